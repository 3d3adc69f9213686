/*
 * A filter condition that keeps five week-of-month check flags and turns the selected ones into a
 * boolean operand tree. SetWeekSelected changes a flag and marks the condition changed.
 * TreeProtected reads the flags and ORs one numeric equality per selected week against a shared
 * week-of-month operand built on the field leaf. The only persisted property, "Weeks", is tracked
 * by a property manager. That manager is saved, restored and reset together with the base class,
 * whose managers sit at level + 1, index 0.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	public partial class DateTimeWeekOfMonthEditor : ConditionEditorBase, ICheckBoxArrayProvider
	{
		#region Nested Types

		internal class WeekOfMonthCondition: TreeFieldFilteringCondition, SysaVo.WinForms.Internal.IPropertyManagerContainer
		{
			#region Constructors

			protected WeekOfMonthCondition()
			{
				m_pm = new SysaVo.WinForms.Internal.PropertyManager(m_sPersistedProperties, new int[]{0});
			}

			public WeekOfMonthCondition(Data.DataField field): base(field)
			{
				m_pm = new SysaVo.WinForms.Internal.PropertyManager(m_sPersistedProperties, new int[]{0});
			}

			#endregion

			#region Private Accessors

			/// <summary>
			/// Creates the flags on first use as five false values. Index i stands for week i + 1.
			/// </summary>
			private bool[] GetWeekFlags()
			{
				if (m_wWeeks == null)
					m_wWeeks = new bool[5];

				return m_wWeeks;
			}

			/// <summary>
			/// Built once and reused by every equality in the tree, so all comparisons share one
			/// operand over the field leaf.
			/// </summary>
			private DateTimeWeekOfMonth GetWeekOperand()
			{
				if (m_oWeekOfMonth == null)
				{
					DateTimeWeekOfMonth t_oWeekOfMonth = new DateTimeWeekOfMonth();
					t_oWeekOfMonth.Operand = (DateTimeLeaf)(object)FieldLeaf;
					m_oWeekOfMonth = t_oWeekOfMonth;
				}

				return m_oWeekOfMonth;
			}

			#endregion

			#region Overrides

			protected override IOperand<bool> TreeProtected
			{
				get
				{
					IOperand<bool> t_oOperand = null;
					List<int> t_oIndexes = GetSelectedWeeks();

					// With no weeks selected the condition is constant false. With all five
					// selected it is constant true, and no comparisons are built.
					if (t_oIndexes.Count == 0)
						return new BooleanLeaf { Value = false };

					if (t_oIndexes.Count == 5)
						return new BooleanLeaf { Value = true };

					foreach(int i in t_oIndexes)
					{
						NumericEqual t_oEqual = new NumericEqual();
						// Turns the flag index into a week number. For example, selecting indices
						// 0 and 2 gives (1 == week) OR (3 == week).
						t_oEqual.LeftHandOperand = new NumericLeaf { Value = (double)(i + 1) };
						t_oEqual.RightHandOperand = GetWeekOperand();

						t_oOperand = OperandTreeHelper.CombineOperands<Or>(t_oOperand, t_oEqual);
					}

					return t_oOperand;
				}
			}

			protected override bool ShowAddChildLeaves
			{
				get { return false; }
			}

			#endregion

			#region Public Properties

			/// <summary>
			/// The index is not range-checked, so a value outside 0 to 4 throws
			/// IndexOutOfRangeException.
			/// </summary>
			public bool IsWeekSelected(int index)
			{
				return GetWeekFlags()[index];
			}

			public void SetWeekSelected(int index, bool selected)
			{
				GetWeekFlags()[index] = selected;
				// Set on every call, even when the flag already had that value.
				ConditionChanged = true;
			}

			public List<int> GetSelectedWeeks()
			{
				List<int> t_oIndexes = new List<int>();

				for(int j=0; j<GetWeekFlags().Length; j++)
					if (GetWeekFlags()[j])
						t_oIndexes.Add(j);

				return t_oIndexes;
			}

			#endregion

			#region overrides
			protected override void AddChildLeaves(IOperand<bool> tree)
			{
			}
			#endregion
			#region PropertyManager
			private SysaVo.WinForms.Internal.PropertyManager.ContainerCollection GetPropertyContainers()
			{
				return null;
			}

			protected override void ResolveNestedProperties(
				BinaryWriter savedPropertyManagers,
				int level,
				int index,
				bool reverseOperations,
				out bool isAnyPropertySet,
				out bool isAnyPropertyDirty)
			{
				// This manager is written at the given level and index before the base class
				// writes at level + 1. RestorePropertyManagers reads in the same order, so the two
				// methods must stay in step.
				m_pm.SaveState(savedPropertyManagers, level, index);
				base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
				// The caller sees a property as set or dirty if either the base class or this
				// manager reports it.
				isAnyPropertySet = isAnyPropertySet || m_pm.IsAnySet;
				isAnyPropertyDirty = isAnyPropertyDirty || m_pm.IsAnyDirty;
			}
			
			protected override void RestorePropertyManagers(
				BinaryReader savedPropertyManagers,
				int          level,
				int          index,
				bool         reverseOperations)
			{
				m_pm.RestoreFromState(savedPropertyManagers, level, index);
				
				base.RestorePropertyManagers(
					savedPropertyManagers,
					level + 1,
					0,
					reverseOperations);
			}
			
			/// <summary>
			/// The explicit interface members forward to the protected overrides, so calls through
			/// the interface run the same logic.
			/// </summary>
			void SysaVo.WinForms.Internal.IPropertyManagerContainer.RestorePropertyManagers(
				BinaryReader savedPropertyManagers,
				int          level,
				int          index, 
				bool         reverseOperations)
			{
				this.RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
			}
			
			protected override void ResetDirty()
			{
				base.ResetDirty();
				m_pm.ResetDirty();
			}
			
			void SysaVo.WinForms.Internal.IPropertyManagerContainer.ResetDirty()
			{
				this.ResetDirty();
			}
			
			protected override void MakeSetDirty()
			{
				base.MakeSetDirty();
				m_pm.MakeSetDirty();
			}
			
			void SysaVo.WinForms.Internal.IPropertyManagerContainer.MakeSetDirty()
			{
				this.MakeSetDirty();
			}
			
			protected override void Save(SysaVo.WinForms.Internal.IPersistWriter writer)
			{
				base.Save(writer);
				m_pm.Save(writer);
				
				// Writes m_wWeeks as it is, which may be null if no flag was ever touched.
				writer.WriteArray(
					"Weeks",
					m_wWeeks,
					typeof(bool[]),
					null);
			}
			
			protected override void Load(SysaVo.WinForms.Internal.IPersistReader reader)
			{
				base.Load(reader);
				m_pm.Load(reader);

				// The flag is true when the ApplyProperties style bit is not set, that is on a full load.
				bool t_bIndexed = (reader.Style & PersistStyle.ApplyProperties) == 0;
				bool t_bFound   = false;
				
				// "Weeks" is read only when the manager allows property 0 for this reader.
				if (m_pm.ShouldSerialize(reader, 0))
				{
					bool[] t_aWeeks = (bool[])reader.ReadArray(
						"Weeks",
						null,
						typeof(bool[]),
						null, out t_bFound);

					if (t_bFound)
						m_wWeeks = t_aWeeks;
				}

				// On a full load, a missing "Weeks" clears the flags, so they are recreated as all
				// false. When only applying properties, the current flags are kept.
				if (t_bIndexed && !t_bFound)
					m_wWeeks = null;
			}
			#endregion
			#region Fields
			private bool[] m_wWeeks;
			private DateTimeWeekOfMonth m_oWeekOfMonth;
			private SysaVo.WinForms.Internal.PropertyManager m_pm;
			private static string[] m_sPersistedProperties = {"Weeks"};
			#endregion
		}
		#endregion
	}
}
