/*
 * Groups date values by calendar month. MonthGroupMembership turns each date into an integer key,
 * builds the same key as an expression tree for grouping and filtering, and turns keys back into
 * titled group definitions. The MergeYears flag lives in property manager slot 0; the setter and
 * Load write it there, and both the key code and the group definition read it. A group definition
 * copies the flag when it is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed partial class DateTimeDataField
	{
		/// <summary>
		/// Groups dates by their month. Unless <see cref="MergeYears"/> is set, the same month of
		/// different years gives different groups; the key is then Year * 12 + Month, else Month.
		/// </summary>
		public sealed partial class MonthGroupMembership
		{
			/// <summary>
			/// The static constructor runs before any instance is built, so fieldNames is already
			/// filled when this initializer reads it; its single entry makes MergeYears slot 0.
			/// </summary>
			private PropertyManager propertyManager = new PropertyManager(fieldNames, new int[0]);

			static MonthGroupMembership()
			{
				fieldNames = new string[] { "MergeYears" };
			}

			/// <summary>Gets or sets whether the same month of different years falls into one group.</summary>
			[DefaultValue(false)]
			public bool MergeYears
			{
				get { return mergeYears; }
				set
				{
					// Assigning the current value does nothing: the slot is not marked set and no
					// change is notified.
					if (mergeYears != value)
					{
						mergeYears = propertyManager.Set(value, 0);
						NotifyChanged();
					}
				}
			}

			private bool ShouldSerializeMergeYears()
			{
				return propertyManager.IsSet(0);
			}

			[EditorBrowsable(EditorBrowsableState.Never)]
			public void ResetMergeYears()
			{
				// Unlike the setter, a reset stores false without calling NotifyChanged.
				mergeYears = propertyManager.Reset<bool>(0, false);
			}

			[CLSCompliant(false)]
			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);
				propertyManager.Load(reader);
				// A full load resets a value missing from the stream; applying properties keeps it.
				bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;
				bool value = false, isSet = false;
				// The stream is read only when the manager says slot 0 takes part in this load.
				if (propertyManager.ShouldSerialize(reader, 0))
				{
					isSet = reader.Read("MergeYears", ref value);
					if (isSet)
						mergeYears = propertyManager.Set(value, 0);
				}
				if (resetMissing && !isSet)
					ResetMergeYears();
			}

			protected override int? GetKeyFromValue(DateTime value)
			{
				// With years kept, year 2000 month 3 gives 2000 * 12 + 3 = 24003; with MergeYears
				// it gives 3.
				return MergeYears ? value.Month : value.Year * MonthCount + value.Month;
			}

			/// <summary>Builds the expression form of GetKeyFromValue for the given date.</summary>
			private IOperand<double> CreateDateOperand(LeafOperand<DateTime, DateTimeDataField>.LeafValue value)
			{
				// This builds the same formula as GetKeyFromValue, so keys computed in memory and
				// keys computed by the expression agree.
				IOperand<double> result = new DateTimeMonthOfYear { Operand = new DateTimeLeaf { Value = value } };
				if (!MergeYears)
					result = new Addition
					{
						LeftHandOperand = new Multiplication {
							LeftHandOperand = new DateTimeYear { Operand = new DateTimeLeaf { Value = value } },
							RightHandOperand = (NumericLeaf)(double)MonthCount
						},
						RightHandOperand = result
					};
				return result;
			}

			protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields,
				SortDirection sortDirection, out bool supported)
			{
				// Null rows take the key of NullValue under AssumeValue, and a null key otherwise.
				NumericCondition condition = new NumericCondition {
					TestCondition = new DateTimeEqual {
						LeftHandOperand = new DateTimeLeaf { Value = (DateTimeDataField)DataField },
						RightHandOperand = new DateTimeLeaf { Value = null }
					}
				};
				DateTime? nullValue = null;
				// A NullValue is converted only under AssumeValue; any other null usage leaves
				// nulls in a null-keyed group.
				if (DataField.NullUsage == NullUsage.AssumeValue && DataField.NullValue != null)
					nullValue = ConversionFunction(DataField.NullValue);
				if (nullValue.HasValue)
					condition.TrueExpression = CreateDateOperand(nullValue.Value);
				else
					condition.TrueExpression = new NumericLeaf { Value = null };
				condition.FalseExpression = CreateDateOperand((DateTimeDataField)DataField);
				supported = true;
				return new TreeGroupingExpression { Tree = condition };
			}

			protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
			{
				// The column's key expression is compared with the key computed directly from the
				// right value, so the filter matches every row in the same month group.
				return new NumericEqual(CreateDateOperand((DateTimeDataField)((DateTimeLeaf)left).DataField),
					new NumericLeaf { Value = (int)GetKeyFromValue(right.Value).Value });
			}

			protected override GroupDefinition CreateGroupFromKey(int? key, SortDirection sortDirection,
				FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				// The expander is parsed before it is cloned, so each group gets its own copy that
				// is already parsed.
				formatStringExpander.ParseXmlIfNeeded();
				formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
				// MergeYears is passed by value, so changing it later does not alter definitions
				// that already exist.
				return new MonthGroupDefinition(this, key, formatStringExpander, dataFields, MergeYears);
			}

			/// <summary>The default title expands the "Name" macro, e.g. "March 2024".</summary>
			protected override string DefaultTitle { get { return "{Name}"; } }

			protected override ICollection<string> GetMacros()
			{
				ICollection<string> result = base.GetMacros();
				// Adding Name lets the default "{Name}" title expand.
				result.Add("Name");
				return result;
			}

			protected override System.Windows.Forms.Control GetInputControlsInternal()
			{
				return new MonthMembershipControl { GroupMembership = this };
			}

			/// <summary>A month group; "Name" is the month name, followed by the year unless years are merged.</summary>
			private sealed class MonthGroupDefinition : DateTimeGroupDefinition
			{
				private readonly bool mergeYears;

				public MonthGroupDefinition(MonthGroupMembership grouping, int? key, FormatStringExpander formatStringExpander,
					DataFieldCollection dataFields, bool mergeYears)
					: base(grouping, key, formatStringExpander, dataFields, grouping)
				{
					this.mergeYears = mergeYears;
				}

				protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item,
					FormatStringExpander.Token token, CultureInfo culture)
				{
					if (token.Value != "Name")
					{
						base.ExpandMacro(ref item, token, culture);
						return;
					}
					// A text item is created when the caller passes none.
					if (item == null)
						item = new FormatStringExpander.TextItem();
					// Key 24003 splits back into (24003 - 1) / 12 = 2000 and (24003 - 1) % 12 + 1
					// = 3, which formats as the culture's year-month pattern; a merged key of 3
					// gives just the month name.
					if (!Key.HasValue)
						item.Value = Resources.NullGroupTitle;
					else if (mergeYears)
						item.Value = DateTimeFormatInfo.GetInstance(culture).GetMonthName(Key.Value);
					else
						item.Value = new DateTime((Key.Value - 1) / MonthCount, (Key.Value - 1) % MonthCount + 1, 1).ToString("y", culture);
				}
			}
		}
	}
}
