using System.Collections.Generic;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;
using System;

namespace SysaVo.WinForms.Data
{
	public sealed partial class DateTimeDataField
	{
		/// <summary>
		/// Provides the grouping behavior that gathers data into groups based on the values of a single <see cref="DateTimeDataField"/>
		/// formatted to a year.
		/// </summary>
		/// <remarks>
		/// With this grouping style, the data from a <see cref="DateTimeDataField"/> can be grouped by its year rather than
		/// creating a group for every date found in every record.
		/// </remarks>
		public sealed class YearGroupMembership : DataField.EqualKeyGrouping<int, DateTime>
		{
			/// <exclude />
			protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
			{
				// Null dates take the true branch and are given their own year key; all other
				// dates take their year from the leaf operand.
				NumericCondition ncount = new NumericCondition
				{
					TestCondition = new DateTimeEqual
					{
						LeftHandOperand = new DateTimeLeaf {Value = ((DateTimeDataField)DataField)},
						RightHandOperand = new DateTimeLeaf {Value = null}
					},
					FalseExpression = new DateTimeYear {Operand = (IOperand<DateTime>)DataField.CreateLeafOperand()}
				};
				// When nulls are meant to stand for a value, that value's year is used as the key.
				// For example, a null value of 1 Jan 2000 puts null rows in group 2000.
				if (DataField.NullUsage == NullUsage.AssumeValue && DataField.NullValue != null)
				{
					// If the conversion gives no date, the leaf is left null, so the key is null
					// too.
					DateTime? nullValue = ConversionFunction.Invoke(DataField.NullValue);
					ncount.TrueExpression = new DateTimeYear
					{
						Operand = new DateTimeLeaf
						{
							Value = nullValue.HasValue ? (LeafOperand<DateTime, DateTimeDataField>.LeafValue)nullValue.Value : null
						}
					};
				}
				else
				{
					// Otherwise null rows get a null key and form a group of their own.
					ncount.TrueExpression = new NumericLeaf {Value = null};
				}
				IGroupingExpression ret = new TreeGroupingExpression {Tree = ncount};
				supported = true;
				return ret;
			}
			
			/// <exclude />
			protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
			{
				// The filter compares years as doubles, matching the numeric year the grouping
				// expression produces.
				return new NumericEqual(new DateTimeYear((DateTimeLeaf)left), new NumericLeaf {Value = (double)GetKeyFromValue(right.Value).Value});
			}

			/// <exclude />
			protected override int? GetKeyFromValue(DateTime value)
			{
				return value.Year;
			}

			/// <exclude />
			protected override GroupDefinition CreateGroupFromKey(int? key, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				// The expander is parsed before it is cloned, so each clone holds the parsed
				// state; each group then gets its own copy.
				formatStringExpander.ParseXmlIfNeeded();
				formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();

				return new DateTimeGroupDefinition(this, key, formatStringExpander, dataFields, this);
			}

			/// <exclude />
			protected override string DefaultTitle
			{
				get
				{
					return "{Key}";
				}
			}
		}
	}
}
