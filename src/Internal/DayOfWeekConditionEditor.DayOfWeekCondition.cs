/*
 * Represents a day-of-week filter as seven selection flags and turns them into a boolean operand
 * tree. The tree compares each selected index against a day-of-week operand derived from the
 * field's date leaf. A PropertyManager tracks the single "Days" property for state saving,
 * restoring, dirty tracking and persistence, and each override runs the base step alongside it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;
using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

namespace SysaVo.WinForms.Data.Internal
{
	#region Conditions Editors

	/// <summary>
	/// For internal usage only.
	/// </summary>
	internal partial class DayOfWeekConditionEditor : ConditionEditorBase, ICheckBoxCollectionHolder
	{
		[DefaultMember("Item")]
		internal class DayOfWeekCondition : TreeFieldFilteringCondition, IPropertyManagerContainer
		{
			/// <summary>
			/// Created lazily by GetDays, so a null value reads as seven unselected days.
			/// </summary>
			private bool[] mDays;
			/// <summary>
			/// Cached, so every equality in the tree shares one day-of-week operand.
			/// </summary>
			private DateTimeDayOfWeek mDayOfWeekOperand;
			/// <summary>
			/// Built from propertyNames with one slot, matching the single "Days" entry.
			/// </summary>
			private PropertyManager mManagers;
			
			protected DayOfWeekCondition() : 
					base() { this.mManagers = new PropertyManager(propertyNames, new int[1]); }
			
			public DayOfWeekCondition(DataField field) : 
					base(field) { this.mManagers = new PropertyManager(propertyNames, new int[1]); }
			
			readonly static string[] propertyNames = new String[] { 
					"Days"
				};
			
			
			private bool[] GetDays()
			{
				if (this.mDays == null) {
					this.mDays = new System.Boolean[7];
				}
				return this.mDays;
			}
			private DateTimeDayOfWeek BuildDayOfWeek()
			{
				// The cast to DateTimeLeaf throws if FieldLeaf is not a date leaf.
				if (this.mDayOfWeekOperand == null) {
					this.mDayOfWeekOperand = new DateTimeDayOfWeek { Operand = (DateTimeLeaf)FieldLeaf };
				}
				return this.mDayOfWeekOperand;
			}
			public List<int> GetSelectedDayIndexes()
			{
				List<int> selected = new List<int>();
				int i = 0;
				// Collects indexes in ascending order; for example, flags set at 1 and 3 give the
				// list [1, 3].
				while (i < this.GetDays().Length)
					if (this.GetDays()[i]) selected.Add(i++); else i++;
				return selected;
			}
			/// <summary>
			/// Valid days are 0 to 6; any other index throws IndexOutOfRangeException.
			/// </summary>
			public bool IsDaySelected(int day)
			{
				return this.GetDays()[day];
			}
			public void SetDaySelected(int day, bool value)
			{
				this.GetDays()[day] = value;
				// Marks the condition as changed so its tree is rebuilt from the new flags.
				ConditionChanged = true;
			}
			#region Overrides

			protected override bool ShowAddChildLeaves
			{
				get { return false; }
			}
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					List<int> days = this.GetSelectedDayIndexes();
					// With no day selected, the result is a constant false leaf that matches no
					// row.
					if (days.Count == 0)
					{
						BooleanLeaf never = new BooleanLeaf();
						never.Value = (LeafOperand<bool, BooleanDataField>.LeafValue)false;
						return never;
					}
					// With all seven days selected, the result is a constant true leaf.
					if (days.Count == 7)
					{
						BooleanLeaf always = new BooleanLeaf();
						always.Value = (LeafOperand<bool, BooleanDataField>.LeafValue)true;
						return always;
					}
					IOperand<bool> result = null;
					// Combines the equalities with Or, starting from null. For indexes [1, 3],
					// this gives Or(1 == dayOfWeek, 3 == dayOfWeek).
					foreach (int day in days)
					{
						NumericEqual equal = new NumericEqual();
						NumericLeaf dayLeaf = new NumericLeaf();
						dayLeaf.Value = (LeafOperand<double, NumericDataField>.LeafValue)(double)day;
						equal.LeftHandOperand = dayLeaf;
						equal.RightHandOperand = this.BuildDayOfWeek();
						result = OperandTreeHelper.CombineOperands<Or>(result, equal);
					}
					return result;
				}
			}
			protected override void AddChildLeaves(IOperand<bool> condition)
			{
			}
			private SysaVo.WinForms.Internal.PropertyManager.ContainerCollection GetPropertyContainers()
			{
				return (null);
			}
			protected override void ResolveNestedProperties(BinaryWriter writer, int level, int index, bool all, out bool anySet, out bool anyDirty)
			{
				// Saves this condition's managers at the given level and index before the base
				// state, which goes at level + 1, index 0. RestorePropertyManagers reads the state
				// back in the same order.
				mManagers.SaveState(writer, level, index);
				base.ResolveNestedProperties(writer, level + 1, 0, all, out anySet, out anyDirty);
				// Reports set or dirty if either the base or this condition's own managers are.
				anySet = anySet | mManagers.IsAnySet;
				anyDirty = anyDirty | mManagers.IsAnyDirty;
			}
			protected override void RestorePropertyManagers(BinaryReader reader, int level, int index, bool all)
			{
				mManagers.RestoreFromState(reader, level, index);
				base.RestorePropertyManagers(reader, level + 1, 0, all);
			}
			void SysaVo.WinForms.Internal.IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int level, int index, bool all) { this.RestorePropertyManagers(reader, level, index, all); }
			protected override void ResetDirty()
			{
				base.ResetDirty();
				mManagers.ResetDirty();
			}
			void SysaVo.WinForms.Internal.IPropertyManagerContainer.ResetDirty() { this.ResetDirty(); }
			protected override void MakeSetDirty()
			{
				base.MakeSetDirty();
				mManagers.MakeSetDirty();
			}
			void SysaVo.WinForms.Internal.IPropertyManagerContainer.MakeSetDirty() { this.MakeSetDirty(); }
			protected override void Save(IPersistWriter writer)
			{
				base.Save(writer);
				mManagers.Save(writer);
				// Writes mDays as it is, which may still be null if no day was ever read or set.
				writer.WriteArray("Days", (Array)mDays, typeof(bool[]), (Type)null);
			}
			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);
				mManagers.Load(reader);
				// Bit 0 of reader.Style clear means that a missing "Days" entry resets the
				// selection.
				bool clearIfMissing = (((int)reader.Style) & 1) == 0;
				bool found = false;
				if (mManagers.ShouldSerialize(reader, 0))
				{
					bool[] days = (bool[])reader.ReadArray("Days", (Array)null, typeof(bool[]), (Type)null, out found);
					if (found)
						mDays = days;
				}
				// The flags also reset when ShouldSerialize declines the property, because found
				// stays false. GetDays then recreates them as all unselected.
				if (clearIfMissing && !found)
					mDays = null;
			}

			#endregion
		}
		
	}
	#endregion
}
