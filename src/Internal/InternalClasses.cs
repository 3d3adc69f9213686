/*
 * Combines a collection of filter conditions with an optional inner condition by logical AND, in
 * two forms: one builds an expression tree and the other evaluates rows directly. Both forms save
 * and load the inner condition next to the collection's own state. A one-field property manager
 * tracks whether the inner condition is set or dirty, and its state slot is written before the
 * base collection's slots. Static helpers flatten or combine binary boolean operations and strip
 * chains of Not. A generic numeric editor creates typed conditions from its data field and value,
 * and reads the value back from them.
 */
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	internal sealed class AndTreeFilteringCondition :
		FilterConditionCollection, ITreeFilteringCondition, IFilteringCondition, IPropertyManagerContainer
	{
		private static readonly string[] fieldList = new string[] { "InnerCondition" };
		private ITreeFilteringCondition innerCondition;
		/// <summary>
		/// Tracks the single field "InnerCondition" at field index 0, which is the index Load
		/// passes to ShouldSerialize.
		/// </summary>
		private PropertyManager propertyManager = new PropertyManager(fieldList, new int[] { ConditionStates.Initial });

		public AndTreeFilteringCondition()
		{
		}

		public AndTreeFilteringCondition(ITreeFilteringCondition innerCondition)
		{
			InnerCondition = innerCondition;
		}

		private ITreeFilteringCondition InnerCondition
		{
			get { return innerCondition; }
			set { innerCondition = value; }
		}

		protected override IOperand<bool> Tree
		{
			get
			{
				if (InnerCondition == null)
					return base.Tree;
				// With no inner condition the base tree is returned unchanged; otherwise both
				// trees are joined, e.g. base tree b and inner tree i give And(b, i). The tree is
				// rebuilt on every read.
				return new And(base.Tree, InnerCondition.Tree);
			}
		}

		IOperand<bool> ITreeFilteringCondition.Tree
		{
			get { return Tree; }
		}

		private PropertyManager.ContainerCollection Containers
		{
			get { return null; }
		}

		protected override void ResolveNestedProperties(BinaryWriter w, int index, int version, bool serializeProperties,
			out bool isSet, out bool isDirty)
		{
			// This manager takes slot index and the base collection continues at index + 1 with
			// version 0. RestorePropertyManagers reads the slots in the same order, so the two
			// methods must stay in step.
			propertyManager.SaveState(w, index, version);
			base.ResolveNestedProperties(w, index + 1, 0, serializeProperties, out isSet, out isDirty);
			// OR-ing keeps the flags true if either the base collection or this class's own field
			// reports set or dirty.
			isSet |= propertyManager.IsAnySet;
			isDirty |= propertyManager.IsAnyDirty;
		}

		protected override void RestorePropertyManagers(BinaryReader r, int index, int version, bool isVersionChanged)
		{
			// Mirrors the slot layout written by ResolveNestedProperties: own slot at index, base
			// collection from index + 1 with version 0.
			propertyManager.RestoreFromState(r, index, version);
			base.RestorePropertyManagers(r, index + 1, 0, isVersionChanged);
		}

		/// <summary>
		/// The explicit interface members forward to the protected overrides, so calls through
		/// IPropertyManagerContainer run the same logic.
		/// </summary>
		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader r, int index, int version, bool isVersionChanged)
		{
			RestorePropertyManagers(r, index, version, isVersionChanged);
		}

		protected override void ResetDirty()
		{
			base.ResetDirty();
			propertyManager.ResetDirty();
		}

		void IPropertyManagerContainer.ResetDirty()
		{
			ResetDirty();
		}

		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();
			propertyManager.MakeSetDirty();
		}

		void IPropertyManagerContainer.MakeSetDirty()
		{
			MakeSetDirty();
		}

		protected override void Save(IPersistWriter w)
		{
			base.Save(w);

			propertyManager.Save(w);

			w.WriteObject("InnerCondition", InnerCondition, null);
		}

		protected override void Load(IPersistReader r)
		{
			base.Load(r);

			propertyManager.Load(r);

			// True when the reader's style lacks ApplyProperties. In that case an inner condition
			// that is not read back is cleared. With ApplyProperties, the current inner condition
			// is kept.
			bool shouldSerializeInnerCondition = (r.Style & PersistStyle.ApplyProperties) == 0;
			bool cached = false;
			ITreeFilteringCondition val = default(ITreeFilteringCondition); 
			if (propertyManager.ShouldSerialize(r, 0))
			{
				val = (ITreeFilteringCondition)
					r.ReadObject("InnerCondition", InnerCondition, null, out cached);
				// The read value replaces the current one only when ReadObject sets cached to
				// true.
				if (cached) InnerCondition = val;
			}
			if (shouldSerializeInnerCondition && !cached) InnerCondition = null;
		}

		private static class ConditionStates
		{
			public const int Initial = 0;
		}
	}

	internal sealed class AndFilteringCondition :
		FilterConditionCollection, IPropertyManagerContainer, IFilteringCondition
	{
		private static readonly string[] fieldList = new string[] { "InnerCondition" };
		private IFilteringCondition innerCondition;
		private PropertyManager propertyManager = new PropertyManager(fieldList, new int[] { CollectionStates.Initial });

		public AndFilteringCondition()
		{
		}

		public AndFilteringCondition(IFilteringCondition innerCondition)
		{
			InnerCondition = innerCondition;
		}

		private IFilteringCondition InnerCondition
		{
			get { return innerCondition; }
			set { innerCondition = value; }
		}

		public override bool Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			// The base collection's result comes first. Because &= on bool does not short-circuit,
			// the inner condition is still evaluated when the base result is already false.
			bool result = base.Evaluate(dataRow, dataFields);
			if (InnerCondition != null)
				result &= InnerCondition.Evaluate(dataRow, dataFields);
			return result;
		}

		bool IFilteringCondition.Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			return Evaluate(dataRow, dataFields);
		}

		private PropertyManager.ContainerCollection Containers
		{
			get { return null; }
		}

		protected override void ResolveNestedProperties(BinaryWriter w, int index, int version, bool serializeProperties,
			out bool isSet, out bool isDirty)
		{
			propertyManager.SaveState(w, index, version);
			base.ResolveNestedProperties(w, index + 1, 0, serializeProperties, out isSet, out isDirty);
			isSet |= propertyManager.IsAnySet;
			isDirty |= propertyManager.IsAnyDirty;
		}

		protected override void RestorePropertyManagers(BinaryReader r, int index, int version, bool isVersionChanged)
		{
			propertyManager.RestoreFromState(r, index, version);
			base.RestorePropertyManagers(r, index + 1, 0, isVersionChanged);
		}

		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader r, int index, int version, bool isVersionChanged)
		{
			RestorePropertyManagers(r, index, version, isVersionChanged);
		}

		protected override void ResetDirty()
		{
			base.ResetDirty();
			propertyManager.ResetDirty();
		}

		void IPropertyManagerContainer.ResetDirty()
		{
			ResetDirty();
		}

		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();
			propertyManager.MakeSetDirty();
		}

		void IPropertyManagerContainer.MakeSetDirty()
		{
			MakeSetDirty();
		}

		protected override void Save(IPersistWriter w)
		{
			base.Save(w);

			propertyManager.Save(w);

			w.WriteObject("InnerCondition", InnerCondition, null);
		}

		protected override void Load(IPersistReader r)
		{
			base.Load(r);

			propertyManager.Load(r);

			bool shouldSerializeInnerCondition = (r.Style & PersistStyle.ApplyProperties) == 0;
			bool cached = false;
			IFilteringCondition val = default(IFilteringCondition);
			if (propertyManager.ShouldSerialize(r, 0))
			{
				val = (IFilteringCondition)
					r.ReadObject("InnerCondition", InnerCondition, null, out cached);
				if (cached) InnerCondition = val;
			}
			// Same rule as the tree variant: without ApplyProperties, an inner condition that was
			// not read is reset to null.
			if (shouldSerializeInnerCondition && !cached)
				InnerCondition = null;
		}

		private static class CollectionStates
		{
			public const int Initial = 0;
		}
	}

	internal static class OperandTreeHelper
	{
		/// <summary>
		/// Any operand that is not a T is added as a leaf, and a T is split into its left and right
		/// sides in that order. With T = And, And(And(a, b), c) yields [a, b, c]. A null condition
		/// is added as a null entry.
		/// </summary>
		private static void RecursiveAdd<T>(IOperand<bool> condition, ref OperandList result)
			where T : BinaryOperation<bool, bool>
		{
			BinaryOperation<bool, bool> andCondition = condition as T;
			if (andCondition == null)
				result.Add(condition);
			else
			{
				RecursiveAdd<T>(andCondition.LeftHandOperand, ref result);
				RecursiveAdd<T>(andCondition.RightHandOperand, ref result);
			}
		}

		/// <summary>
		/// Each Not layer toggles the flag, so Not(Not(Not(x))) returns x with isInversionSet true,
		/// and Not(Not(x)) returns x with false.
		/// </summary>
		public static IOperand<bool> SimplifyNot(IOperand<bool> condition, out bool isInversionSet)
		{
			IOperand<bool> result = condition;
			bool invert = false;
			Not notOp = result as Not;
			while (notOp != null)
			{
				invert = !invert;
				result = notOp.Operand;
				notOp = result as Not;
			}
			isInversionSet = invert;
			return result;
		}

		/// <summary>
		/// A null side yields the other side unchanged, so two nulls give null. Only when both
		/// sides exist is a new T built with left and right in the given order.
		/// </summary>
		public static IOperand<bool> CombineOperands<T>(IOperand<bool> leftOperand, IOperand<bool> rightOperand)
			where T : BinaryOperation<bool, bool>, new()
		{
			if (leftOperand == null) return rightOperand;
			if (rightOperand == null) return leftOperand;

			T condition = new T();
			condition.LeftHandOperand = leftOperand;
			condition.RightHandOperand = rightOperand;
			return condition;
		}

		public static OperandList CollectOperands<T>(IOperand<bool> condition)
			where T : BinaryOperation<bool, bool>
		{
			OperandList result = new OperandList();
			RecursiveAdd<T>(condition, ref result);
			return result;
		}
	}

	internal class OperandList : List<IOperand<bool>>
	{
	}

	/// <summary>
	/// Bridges the numeric editor to one concrete double-valued condition type T, which is chosen
	/// by each subclass.
	/// </summary>
	internal abstract class TypedNumericConditionEditor<T> : NumericConditionEditor
		where T : TypedTreeFieldFilteringCondition<double>, new()
	{
		protected override ITreeFieldFilteringCondition CreateCondition()
		{
			// Each call builds a fresh condition from the editor's current DataField and Value.
			T cond = new T();
			cond.DataField = DataField;
			cond.Value = Value;
			return cond;
		}

		protected sealed override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
		{
			// A condition of another type leaves Value untouched and returns false; a matching
			// type copies its value and returns true.
			T c = condition as T;
			if (c != null)
				Value = c.Value;
			return c != null;
		}
	}

	/// <summary>
	/// Hidden from editor browsing; it fixes T to the equality condition, and its display text
	/// comes from resources.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class EqualNumericConditionEditor : TypedNumericConditionEditor<ConditionEditorBase.EqualFilteringCondition<double>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionEqual; }
		}
	}
}
