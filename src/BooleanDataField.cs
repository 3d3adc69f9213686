/*
 * Represents a boolean data field. Raw item values are turned into bool?, with null and DBNull
 * becoming null. The field offers Min, Max, First and Last aggregations, constant and equal-value
 * groupings, and an equality filter editor. The aggregation method and the group membership are
 * each tracked by a PropertyManager slot that records whether the value was set. Save and Load
 * write or read that manager state before the values, and the nested ResolveNestedProperties and
 * RestorePropertyManagers passes walk this field, its base and its group in a fixed order. Both
 * settings fall back lazily to defaults (Min and equal-value) when read while unset.
 */
#pragma warning disable IDE1006
#pragma warning disable CS0109
#pragma warning disable CS0169
#pragma warning disable CS0414
#pragma warning disable CS0219
#pragma warning disable CS0067
using System;
using System.ComponentModel;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Settings are kept by a PropertyManager whose slot 0 is AggregationMethod and slot 1 is
	/// GroupMembership, in the order of propertyNames. The 0x0 and 0x1 indexes used below must keep matching
	/// that order.
	/// </summary>
	public sealed class BooleanDataField : DataField, IPropertyManagerContainer
	{
		static readonly string[] propertyNames = new string[] { "AggregationMethod", "GroupMembership" };

		/// <summary>
		/// Null until set or loaded; GetAggregationMethod fills it with Min on first read.
		/// </summary>
		private IAggregationMethod<bool?> aggMethod;
		/// <summary>
		/// Null until set or loaded, or until first read through GroupMembership, which creates and
		/// initializes an equal-value grouping.
		/// </summary>
		private IGroupMembership<bool?> group;

		public static class EditorFactories
		{
			public static ConditionEditorBase Equal { get { return new BooleanEqualEditor(); } }
		}

		internal class EqualValueGrouping : DataField.EqualValueGrouping<bool?>
		{
		}

		internal class ConstantGrouping : DataField.ConstantGrouping<bool?>
		{
		}

		public static class GroupMemberships
		{
			/// <summary>
			/// Each read builds a new instance, so no caller shares grouping state with another.
			/// </summary>
			public static EqualValueGrouping<bool?> EqualValue
			{
				get
				{
				  BooleanDataField.EqualValueGrouping eg = new BooleanDataField.EqualValueGrouping();
				  // The name matters: the GroupMembership setter finds the entry to replace in
				  // GroupMembershipList by Name.
				  eg.Name = SysaVo.WinForms.Data.Resources.NumericEqualValueGrouping;
				  return eg;
				}
			}

			public static ConstantGrouping<bool?> Constant
			{
				get
				{
				  BooleanDataField.ConstantGrouping g = new BooleanDataField.ConstantGrouping();
				  g.Name = SysaVo.WinForms.Data.Resources.ConstantIntervalGrouping;
				  return g;
				}
			}
		}

		private sealed class MinAggregation : IAggregationMethod<bool?>
		{
			#region IAggregationMethod<bool?> Members

			public string DisplayName
			{
				get { return SysaVo.WinForms.Data.Resources.MinAggregationMethodName; }
			}

			public string Key
			{
				get { return "Min"; }
			}

			/// <summary>
			/// Orders false below true and skips nulls: a null running result takes current, a null
			/// current keeps the result, and false replaces the result. Trace true, null, false
			/// from a null start gives true, true, false. The result is null only if every value is
			/// null.
			/// </summary>
			public bool? Aggregate(bool? current, bool? lastResult, int index, bool last)
			{
				if (lastResult.HasValue == false)
				return current;
				if (current.HasValue == false)
				return lastResult;
				if (current.Value == false)
				return current;
				else
				return lastResult;
			}

			#endregion
		}

		private sealed class MaxAggregation : IAggregationMethod<bool?>
		{
			#region IAggregationMethod<bool?> Members

			public string DisplayName
			{
				get { return SysaVo.WinForms.Data.Resources.MaxAggregationMethodName; }
			}

			public string Key
			{
				get { return "Max"; }
			}

			/// <summary>
			/// True wins and nulls are skipped; false is taken only while the result is still null.
			/// Trace false, null, true from a null start gives false, false, true.
			/// </summary>
			public bool? Aggregate(bool? current, bool? lastResult, int index, bool last)
			{
			  if (current.HasValue == false)
			    return lastResult;
			  if (current.Value == true)
			    return current;
			  if (lastResult.HasValue == false)
			    return current;
			  else
			    return lastResult;
			}

			#endregion
		}

		public static class AggregationMethods
		{
			public static IAggregationMethod<bool?> Min { get { return new MinAggregation(); } }

			public static IAggregationMethod<bool?> Max { get { return new MaxAggregation(); } }

			public static IAggregationMethod<bool?> First { get { return new FirstAggregationMethod<bool?>(); } }

			public static IAggregationMethod<bool?> Last { get { return new LastAggregationMethod<bool?>(); } }
		}

		/// <summary>
		/// Booleans offer only the equality editor.
		/// </summary>
		protected override IFilteringConditionEditorFactory[] GetDefaultConditionEditorList()
		{
			return new IFilteringConditionEditorFactory[] { EditorFactories.Equal };
		}

		/// <summary>
		/// Slot indexes follow propertyNames; the group is also registered as nested container 1 in
		/// GetContainerCollection.
		/// </summary>
		private SysaVo.WinForms.Internal.PropertyManager pm = new SysaVo.WinForms.Internal.PropertyManager(propertyNames, new int[] {  });

		public BooleanDataField()
		{
			this.Type = typeof(bool);
		}

		protected internal override PropertyDescriptor[] PropertyDescriptors
		{
	get
	{
		return base.PropertyDescriptors;
	}
	// Type is saved before the base setter and reassigned after it, so assigning descriptors
	// leaves the field with the Type it had before.
	set {
		Type savedType = this.Type;
		base.PropertyDescriptors = value;
		this.Type = savedType;
	}
	}

		protected internal override ILeafOperand CreateLeafOperand(object value)
		{
			BooleanLeaf retVal;
			// Checked up front because Convert.ToBoolean(null) returns false rather than failing,
			// which would turn a null into false.
			if (value == null)
				throw new ArgumentException("value cannot be null", "value");
			try
			{
				// A failed conversion, such as the string "yes", is rethrown as ArgumentException
				// with the original exception kept as the inner one.
				retVal = new BooleanLeaf(); retVal.Value = (LeafOperand<bool, BooleanDataField>.LeafValue) Convert.ToBoolean(value);
				return retVal;
			}
			catch (Exception e) { throw new ArgumentException(string.Format("value='{0}' cannot be converted to Boolean", value), "value", e); }
		}

		protected internal override ILeafOperand CreateLeafOperand()
		{
			BooleanLeaf retVal;
			// Casts the field itself to LeafValue, so the leaf refers to this field rather than to
			// a constant.
			retVal = new BooleanLeaf(); retVal.Value = (LeafOperand<bool, BooleanDataField>.LeafValue)this;
			return retVal;
		}

		public static bool SupportsDataType(Type type)
		{
			// The type code is taken after RemoveNullableDecorator, and only TypeCode.Boolean
			// passes.
			TypeCode tc = Type.GetTypeCode(DataField.RemoveNullableDecorator(type));
			if (tc == TypeCode.Boolean)
				return true;
			return false;
		}

		/// <summary>
		/// Called at the end of Load, so a group that was loaded or kept receives the GetBoolean
		/// converter and this field.
		/// </summary>
		void LockSimpleProperties(IPersistReader reader)
		{
			if (group != null)
				group.Initialize(BooleanDataField.GetBoolean, this);
		}

		static bool? GetBoolean(object value)
		{
			// Missing values reach aggregations and groupings as null; other values go through
			// Convert.ToBoolean, so 1 gives true and "False" gives false.
			if (value == null || value == DBNull.Value) return null;
			return Convert.ToBoolean(value);
		}

		protected override bool DefaultIsMeasure { get { return false; } }
		public override object GetValue(object item) { return GetBoolean(base.GetValue(item)); }
		/// <summary>
		/// Only the group takes part as a nested container, under index 1. The aggregation method
		/// is not included, and a group that does not implement IPropertyManagerContainer is added
		/// as null.
		/// </summary>
		PropertyManager.ContainerCollection GetContainerCollection()
		{
			PropertyManager.ContainerCollection containers = new PropertyManager.ContainerCollection(1);
			containers.Add(group as IPropertyManagerContainer, 1);
			return containers;
		}

		[CLSCompliant(false)]
		protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, 
			int level, 
			int index, 
			bool reverseOperations, 
			out bool isAnyPropertySet,
			out bool isAnyPropertyDirty)
		{
			// This field's state is written first at level and index, then the base at level + 1
			// and index 0, then the group at level + 1 and index 1. RestorePropertyManagers reads
			// them back in the same order.
			pm.SaveState(savedPropertyManagers, level, index);
			base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
			GetContainerCollection().ResolveNestedProperties(
				ref pm,
				savedPropertyManagers,
				level + 1,
				1,
				reverseOperations, 
				ref isAnyPropertySet, 
				ref isAnyPropertyDirty);
		}

		[CLSCompliant(false)]
		protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, 
			int level, 
			int index, 
			bool reverseOperations)
		{
			// The order matches ResolveNestedProperties: own state, then the base, then the group.
			pm.RestoreFromState(savedPropertyManagers, level, index);
			base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
			GetContainerCollection().RestorePropertyManagers(
				ref pm,
				savedPropertyManagers,
				level + 1,
				1,
				reverseOperations);
		}

		protected override void ResetDirty()
		{
			base.ResetDirty();
			GetContainerCollection().ResetDirty(ref pm);
		}

		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();
			GetContainerCollection().MakeSetDirty(ref pm);
		}

		[CLSCompliant(false)]
		protected override void Save(IPersistWriter writer)
		{
			// The base is written first, then the pm state, then each value only when pm says its
			// slot should be written. Load reads in the same order.
			base.Save(writer);
			pm.Save(writer);
			if (pm.ShouldSerialize(writer, 0x0))
				writer.WriteObject("AggregationMethod", aggMethod, null);
			if (pm.ShouldSerialize(writer, 0x1))
				writer.WriteObject("GroupMembership", group, null);
		}

		[CLSCompliant(false)]
		protected override void Load(IPersistReader reader)
		{
			base.Load(reader);
			pm.Load(reader);
			// Unless the reader style includes ApplyProperties, a property absent from the stream
			// is reset rather than kept. For example, a missing AggregationMethod nulls aggMethod,
			// so the next read yields Min.
			bool resetUnread = (((IPersistBase)reader).Style & PersistStyle.ApplyProperties) == PersistStyle.None;
			bool found = false;
			if (pm.ShouldSerialize(reader, 0x0))
			{
				IAggregationMethod<bool?> method = (IAggregationMethod<bool?>)
						 reader.ReadObject("AggregationMethod", aggMethod, null, out found);
				if (found)
					aggMethod = pm.Set<IAggregationMethod<bool?>>(method, 0x0);
			}
			if (resetUnread && !found)
				ResetAggregationMethod();
			// Cleared so the group's reset decision does not reuse the result for the aggregation
			// method.
			found = false;
			if (pm.ShouldSerialize(reader, 0x1))
			{
				IGroupMembership<bool?> membership = (IGroupMembership<bool?>)
						 reader.ReadObject("GroupMembership", group, null, out found);
				if (found)
					group = pm.Set<IGroupMembership<bool?>>(membership, 0x1);
			}
			if (resetUnread && !found)
				ResetGroupMembership();
			LockSimpleProperties(reader);
		}

		private bool ShouldSerializeAggregationMethod()
		{
			return pm.IsSet(0);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void ResetAggregationMethod()
		{
			// With aggMethod null, the getter falls back to Min again.
			aggMethod = pm.Reset<IAggregationMethod<bool?>>(0, null);
		}

		private bool ShouldSerializeGroupMembership()
		{
			return pm.IsSet(1);
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public void ResetGroupMembership()
		{
			group = pm.Reset<IGroupMembership<bool?>>(1, null);
		}

		private IAggregationMethod<bool?> GetAggregationMethod()
		{
			// The default is stored in the field but not through pm, so the slot is not marked as
			// set by this read.
			if (aggMethod == null)
				aggMethod = BooleanDataField.AggregationMethods.Min;
			return aggMethod;
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override IAggregationMethod AggregationMethod
		{
			get { return GetAggregationMethod(); }
			set
			{
				aggMethod = pm.Set<IAggregationMethod<bool?>>((IAggregationMethod<bool?>)value, 0x0);
				if (value != null && aggMethod == null)
					throw new ArgumentException(string.Format("Invalid argument type, {0} expected, but {1} found", typeof(IAggregationMethod<bool?>), value.GetType()));
				// An entry with the same DisplayName is replaced at its position; otherwise the
				// method is appended. Either path invalidates the data.
				for (int i = 0; i < AggregationMethodList.Count; i++)
					if (aggMethod.DisplayName == AggregationMethodList[i].DisplayName)
					{
						AggregationMethodList.RemoveAt(i);
						AggregationMethodList.Insert(i, (IAggregationMethod)aggMethod);
						InvalidateData();
						return;
					}
				AggregationMethodList.Add((IAggregationMethod)aggMethod);
				InvalidateData();
			}
		}

		[TypeConverter(typeof(ExpandableObjectConverter))]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override IGroupMembership GroupMembership
		{
			get
			{
				if (group == null)
				{
					// Created outside pm, so a lazy default does not mark slot 1 as set.
					group = BooleanDataField.GroupMemberships.EqualValue;
					group.Initialize(BooleanDataField.GetBoolean, this);
				}
				return group;
			}
			set
			{
				group = pm.Set<IGroupMembership<bool?>>((IGroupMembership<bool?>)value, 0x1);
				// Runs on every assignment so the new grouping converts values with GetBoolean and
				// knows this field; it is then matched by Name like the aggregation setter.
				group.Initialize(BooleanDataField.GetBoolean, this);
				for (int i = 0; i < GroupMembershipList.Count; i++)
					if (group.Name == GroupMembershipList[i].Name)
					{
						GroupMembershipList.RemoveAt(i);
						GroupMembershipList.Insert(i, (IGroupMembership)group);
						InvalidateData();
						return;
					}
				GroupMembershipList.Add((IGroupMembership)group);
				InvalidateData();
			}
		}

		protected override IAggregationMethod[] DefaultAggregationMethodList
		{
			get
			{
				// Min comes first, which matches the fallback in GetAggregationMethod.
				return new IAggregationMethod[] { BooleanDataField.AggregationMethods.Min, BooleanDataField.AggregationMethods.Max, BooleanDataField.AggregationMethods.First, BooleanDataField.AggregationMethods.Last };
			}
		}
		protected override IGroupMembership[] DefaultGroupMembershipList
		{
			get
			{
				// The lazy default in the GroupMembership getter is EqualValue, the second entry
				// here.
				return new IGroupMembership[] { BooleanDataField.GroupMemberships.Constant, BooleanDataField.GroupMemberships.EqualValue };
			}
		}

		protected internal override object AggregateGroup(Internal.IDataGroup group)
		{
			// Goes through GetAggregationMethod, so an unset field aggregates with Min, converting
			// each value through GetBoolean.
			return Aggregate(group, GetAggregationMethod(), BooleanDataField.GetBoolean);
		}
	}
}
#pragma warning restore IDE1006
#pragma warning restore CS0109
#pragma warning restore CS0169
#pragma warning restore CS0414
#pragma warning restore CS0219
#pragma warning restore CS0067
