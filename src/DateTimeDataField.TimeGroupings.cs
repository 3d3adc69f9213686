/*
 * Defines the date and time grouping strategies nested in DateTimeDataField: an Outlook-style
 * interval grouping, equal-key groupings by time of day and by calendar date, and fixed-size
 * intervals inside one day. Each equal-key grouping turns a value into a key with GetKeyFromValue
 * and builds a group definition for that key. That definition renders the "{Key}" title and
 * decides membership through Belongs. Each grouping also supplies a tree expression that performs
 * the same grouping on the query side. The fixed-size grouping maps values and origin to ticks
 * since midnight and rewraps the base interval definitions as DateTimeIntervalGroup.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;

using SysaVo.WinForms.Internal;

using Ex = SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data
{
	/*-----------------------------------------------------------------*\
	|* DateTimeDataField
	\*-----------------------------------------------------------------*/

	public sealed partial class DateTimeDataField : DataField, IPropertyManagerContainer
	{
		public partial class OutlookIntervalGrouping : VariableSizeIntervalGrouping
		{
			/// <summary>
			/// Acts only when the current interval order disagrees with the requested direction, so
			/// calling it again with the same direction changes nothing.
			/// </summary>
			protected override void MatchOriginAndIntervalOrderWithSortDirection(SortDirection sortDirection)
			{
				switch (sortDirection)
				{
					case SortDirection.Ascending:
						{
							if (IntervalsReversed)
							{
								// Ascending intervals start at midnight today, moved back by the
								// weekday number plus WeekStartOffset days, the same origin as the
								// constructor sets, so the interval sizes reach up to now.
								Origin = DateTime.Today - new TimeSpan((int)DateTime.Today.DayOfWeek + WeekStartOffset, 0, 0, 0);
								ReverseIntevals(false);
							}
							break;
						}
					default:
						{
							if (!IntervalsReversed)
							{
								// Any non-ascending direction anchors at the current moment,
								// including its time of day, and reverses the intervals so they
								// run backwards from now.
								Origin = DateTime.Now;
								ReverseIntevals(true);
							}
							break;
						}
				}
			}
			/// <summary>
			/// An empty Panel means this grouping offers no settings to edit.
			/// </summary>
			protected override Control GetInputControlsInternal()
			{
				return new Panel();
			}

			/// <summary>
			/// Days between the start of the current week and the origin: the three 30-day months
			/// and three 7-day weeks before it.
			/// </summary>
			const int WeekStartOffset = OriginDaysOffset;
		}

		/// <summary>
		/// Groups values sharing a time of day on any date; the key is ticks since midnight as a
		/// double, e.g. 13:30 gives 486,000,000,000.
		/// </summary>
		public sealed class EqualTimeGrouping : EqualKeyGrouping<double, DateTime>
		{
			protected override string DefaultTitle { get { return "{Key}"; } }

			/// <summary>
			/// Subtracting the ticks of midnight leaves only the time of day, so 08:00 on different
			/// dates compares equal; null or non-DateTime operands sort before every value and
			/// equal each other.
			/// </summary>
			protected override int CompareObjects(object x, object y)
			{
				DateTime? xx = x as DateTime?;
				DateTime? yy = y as DateTime?;

				if (xx.HasValue)
					xx = xx.Value.AddTicks(-xx.Value.Date.Ticks);
				if (yy.HasValue)
					yy = yy.Value.AddTicks(-yy.Value.Date.Ticks);

				if (xx.HasValue)
				{
					if (yy.HasValue)
						return xx.Value.CompareTo(yy);
					else
						return 1;
				}
				else
				{
					if (yy.HasValue)
						return -yy.Value.CompareTo(xx);
					else
						return 0;
				}
			}

			protected override DataField.GroupDefinition CreateGroupFromKey(double? key, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				return new TimeKeyGroupDefinition(key, formatStringExpander, dataFields, this);
			}

			#region GroupDefinition

			private sealed class TimeKeyGroupDefinition : DataField.GroupDefinition
			{
				private double? numericKey;
				public TimeKeyGroupDefinition(double? key, FormatStringExpander formatStringExpander, DataFieldCollection dataFields, DataField.GroupMembershipBase groupMembership)
					: base(formatStringExpander, dataFields, groupMembership)
				{
					numericKey = key;
				}

				/// <summary>
				/// For the Key token, the tick key is turned back into a TimeSpan and formatted; a
				/// null key shows the null-group title, and other tokens go to the base expansion.
				/// </summary>
				protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item, FormatStringExpander.Token token, CultureInfo culture)
				{
					if (token.Value == "Key")
					{
						if (item == null)
							item = new FormatStringExpander.TextItem();

						item.Value =
							numericKey.HasValue ?
							ExpandFormat(new TimeSpan((long)numericKey.Value)) :
							Resources.NullGroupTitle;
						return;
					}

					// Base Expansion
					base.ExpandMacro(ref item, token, culture);
				}

				/// <summary>
				/// A null value belongs only to the null-key group; otherwise the tick counts must
				/// match exactly, which is reliable because a day's ticks stay below 2^53 and fit a
				/// double exactly.
				/// </summary>
				public override bool Belongs(object value)
				{
					DateTime? dateTime = value as DateTime?;
					if (dateTime == null && numericKey == null)
						return true;
					else if (numericKey == null)
						return false;
					else if (dateTime == null)
						return false;
					return numericKey.Value == dateTime.Value.TimeOfDay.Ticks;
				}
			}

			#endregion GroupDefinition

			protected override double? GetKeyFromValue(DateTime value)
			{
				return value.TimeOfDay.Ticks;
			}

			/// <summary>
			/// The cast requires the owning field to be a DateTimeDataField; the expression groups
			/// by its time of day.
			/// </summary>
			protected override Expressions.IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
			{
				supported = true;
				var retVal = new Ex.TreeGroupingExpression();
				retVal.Tree = new Ex.TimeOfDate((DateTimeDataField)DataField);
				return retVal;
			}
		}

		/// <summary>
		/// Groups by calendar date, discarding the time; null keys form their own group.
		/// </summary>
		public sealed class EqualDateGrouping : EqualKeyGrouping<DateTime, DateTime>
		{
			protected override string DefaultTitle { get { return "{Key}"; } }

			/// <summary>
			/// Same ordering rule as the time grouping, but compares only the Date parts.
			/// </summary>
			protected override int CompareObjects(object x, object y)
			{
				DateTime? xx = x as DateTime?;
				DateTime? yy = y as DateTime?;

				if (xx.HasValue)
					xx = xx.Value.Date;
				if (yy.HasValue)
					yy = yy.Value.Date;

				if (xx.HasValue)
				{
					if (yy.HasValue)
						return xx.Value.CompareTo(yy);
					else
						return 1;
				}
				else
				{
					if (yy.HasValue)
						return -yy.Value.CompareTo(xx);
					else
						return 0;
				}
			}

			protected override DateTime? GetKeyFromValue(DateTime value)
			{
				return value.Date;
			}

			/// <summary>
			/// The format is parsed before cloning, so each group definition gets its own parsed
			/// copy instead of sharing the caller's expander.
			/// </summary>
			protected override DataField.GroupDefinition CreateGroupFromKey(DateTime? key, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				formatStringExpander.ParseXmlIfNeeded();
				formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
				return new DateKeyGroupDefinition(key, formatStringExpander, dataFields, this);
			}

			#region GroupDefinition

			private sealed class DateKeyGroupDefinition : DataField.GroupDefinition
			{
				private DateTime? dateKey;
				public DateKeyGroupDefinition(DateTime? key, FormatStringExpander formatStringExpander, DataFieldCollection dataFields, DataField.GroupMembershipBase groupMembership)
					: base(formatStringExpander, dataFields, groupMembership)
				{
					dateKey = key;
				}

				protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item, FormatStringExpander.Token token, CultureInfo culture)
				{
					if (token.Value == "Key")
					{
						if (item == null)
							item = new FormatStringExpander.TextItem();

						// ToShortDateString follows the current thread culture.
						item.Value =
							dateKey.HasValue ?
							dateKey.Value.Date.ToShortDateString() :
							Resources.NullGroupTitle;
						return;
					}

					// Base Expansion
					base.ExpandMacro(ref item, token, culture);
				}

				/// <summary>
				/// A value matches when its date equals the key; null matches only the null-key
				/// group.
				/// </summary>
				public override bool Belongs(object value)
				{
					DateTime? dateTime = value as DateTime?;
					if (dateTime == null && dateKey == null)
						return true;
					else if (dateKey == null)
						return false;
					else if (dateTime == null)
						return false;
					return dateKey.Value == dateTime.Value.Date;
				}
			}

			#endregion GroupDefinition

			protected override Expressions.IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
			{
				supported = true;
				var retVal = new Ex.TreeGroupingExpression();
				retVal.Tree = new Ex.DateOfDateTime((DateTimeDataField)DataField);
				return retVal;
			}
		}

		public sealed class FixedSizeTimeIntervalGrouping : FixedSizeIntervalGrouping
		{
			/// <summary>
			/// Ticks elapsed since midnight, e.g. 06:00 gives 216,000,000,000.
			/// </summary>
			protected override double ToNumeric(DateTime value)
			{
				DateTime date = value.Date;
				return (value.AddTicks(-date.Ticks)).Ticks;
			}

			protected override DateTime FromNumeric(double value)
			{
				// 8.64E+11 ticks is 24 hours, so a negative value moves forward one day:
				// -36,000,000,000 becomes 828,000,000,000, that is 23:00.
				if (value < 0)
					value += 8.64E+011;
				return new DateTime((long)value);
			}
			/// <summary>
			/// The origin is reduced to its time of day so interval boundaries line up with
			/// ToNumeric's values.
			/// </summary>
			protected override Ex.IOperand<double> OriginNumericOperandProtected
			{
				get
				{
					DateTime origin = Origin;
					DateTime originDate = Origin.Date;
					return (Ex.NumericLeaf)(double)origin.AddTicks(-originDate.Ticks).Ticks;
				}
			}

			/// <summary>
			/// Mirrors ToNumeric in expression form: a null date stays null, otherwise the
			/// time-of-day ticks are used.
			/// </summary>
			protected override Ex.IOperand<double> TOperandToNumeric(Ex.IOperand<DateTime> operand)
			{
				var retVal = new Ex.NumericCondition();
				retVal.TestCondition = new Ex.DateTimeIsNull(operand);
				retVal.TrueExpression = new Ex.NumericLeaf { Value = null };
				retVal.FalseExpression = new Ex.DateTimeTicks(new Ex.TimeOfDate(operand));
				return retVal;
			}

			/// <summary>
			/// The base builds a generic interval definition, which is rewrapped as a
			/// DateTimeIntervalGroup; the null group carries only the open end point.
			/// </summary>
			protected override DataField.GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
			{
				var groupDefinition = (IntervalGrouping<DateTime>.IntervalGroupDefinition)base.CreateGroupFromValue(value, sortDirection, formatStringExpander, dataFields);

				if (groupDefinition.IsNullGroup())
					return new DateTimeIntervalGroup(ConversionFunction, groupDefinition.FormatStringExpander, dataFields, groupDefinition.GetOpenEndPoint(), this);

				return new DateTimeIntervalGroup(groupDefinition.GetStart(), groupDefinition.GetEnd(), ConversionFunction, sortDirection, groupDefinition.FormatStringExpander, dataFields, groupDefinition.GetOpenEndPoint(), MinValue, MaxValue, this);
			}

			/// <summary>
			/// Hides the base Size so that only sizes greater than zero and less than one day are
			/// accepted.
			/// </summary>
			public new System.TimeSpan Size
			{
				get
				{
					return base.Size;
				}
				set
				{
					if (value.Ticks <= 0L)
						throw new Exception("Interval Size must be less than a day");

					// 10,000,000 ticks per second times 86,400 seconds gives 864,000,000,000
					// ticks, so exactly one day is rejected.
					if (value.Ticks >= (10L * 1000L * 1000L * 60L * 60L * 24L)) // 1 day in ticks
						throw new Exception("Interval Size must be less than a day");

					base.Size = value;
				}
			}

			/// <summary>
			/// The returned control edits this grouping, which is assigned as its GroupMembership.
			/// </summary>
			protected override Control GetInputControlsInternal()
			{
				return new FixedSizeTimeIntervalMembershipControl { GroupMembership = this };
			}
		}
		private sealed partial class DateTimeIntervalGroup : DataField.IntervalGrouping<System.DateTime>.IntervalGroupDefinition
		{
			/// <summary>
			/// Adds no behaviour of its own; all arguments go straight to the base interval
			/// definition.
			/// </summary>
			public DateTimeIntervalGroup(System.DateTime start, System.DateTime end, DataField.ConversionFunction<System.Nullable<System.DateTime>> conversionFunction, SortDirection sortDirection, SysaVo.WinForms.Internal.FormatStringExpander formatStringExpander, DataFieldCollection dataFields, EndPoint openEndPoint, System.DateTime minValue, System.DateTime maxValue, DataField.GroupMembershipBase groupMembership) : base(start, end, conversionFunction, sortDirection, formatStringExpander, dataFields, openEndPoint, minValue, maxValue, groupMembership) { }
		}
	}
}
