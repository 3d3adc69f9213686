using System;
using System.Globalization;
using System.Windows.Forms;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;
using NumericLeaf = SysaVo.WinForms.Data.Expressions.NumericLeaf;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// A DataField-derived class used to contain date and/or time values.
	/// </summary>
	public sealed partial class DateTimeDataField : DataField, IPropertyManagerContainer
	{
		#region enum DateTimeContent
		/// <summary>
		/// Specifies the content of a DateTimeDataField with respect to representation of the date and/or time information.
		/// </summary>
		public enum DateTimeContent
		{
			/// <summary>
			/// The field contains date information.
			/// </summary>
			Date,
			/// <summary>
			/// The field contains time information.
			/// </summary>
			Time,
			/// <summary>
			/// The field contains date and time information.
			/// </summary>
			DateTime
		}
		#endregion enum DateTimeContent

		#region enum DateTimePrecision
		/// <summary>
		/// Specifies precision of date/time information.
		/// </summary>
		public enum DateTimePrecision
		{
			/// <summary>
			/// Specifies millisecond precision.
			/// </summary>
			Millisecond,
			/// <summary>
			/// Specifies second precision.
			/// </summary>
			Second,
			/// <summary>
			/// Specifies minute precision.
			/// </summary>
			Minute,
			/// <summary>
			/// Specifies hour precision.
			/// </summary>
			Hour,
			/// <summary>
			/// Specifies day precision.
			/// </summary>
			Day,
			/// <summary>
			/// Specifies month precision.
			/// </summary>
			Month,
			/// <summary>
			/// Specifies year precision.
			/// </summary>
			Year,
			/// <summary>
			/// Specifies default precision.
			/// </summary>
			Default = Minute
		}
		#endregion enum DateTimePrecision

		/// <summary>
		/// Contains factory properties that create new instances of the group memberships
		/// available for date/time fields.
		/// </summary>
		public static class GroupMemberships
		{
			/// <summary>
			/// Gets a new instance of EqualValueGrouping.
			/// </summary>
			public static DataField.EqualValueGrouping<DateTime?> EqualValue
			{
				// Each call returns a new instance, so callers can rename or reconfigure it
				// without affecting other users.
				get
				{
					EqualValueGrouping rule = new EqualValueGrouping();
					rule.Name = Resources.DateTimeEqualValueGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of EqualTimeGrouping.
			/// </summary>
			public static EqualTimeGrouping EqualTime
			{
				get
				{
					EqualTimeGrouping rule = new EqualTimeGrouping();
					rule.Name = Resources.DateTimeEqualTimeGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of EqualDateGrouping.
			/// </summary>
			public static EqualDateGrouping EqualDate
			{
				get
				{
					EqualDateGrouping rule = new EqualDateGrouping();
					rule.Name = Resources.DateTimeEqualDateGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of FixedSizeTimeIntervalGrouping.
			/// </summary>
			public static FixedSizeTimeIntervalGrouping FixedSizeTimeInterval
			{
				get
				{
					FixedSizeTimeIntervalGrouping rule = new FixedSizeTimeIntervalGrouping();
					// The default interval size is one millisecond.
					rule.Size = new TimeSpan(0, 0, 0, 0, 1);
					rule.Name = Resources.FixedSizeTimeIntervalGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of VariableSizeTimeIntervalGrouping.
			/// </summary>
			public static VariableSizeTimeIntervalGrouping VariableSizeTimeInterval
			{
				get
				{
					VariableSizeTimeIntervalGrouping rule = new VariableSizeTimeIntervalGrouping();
					rule.Name = Resources.VariableSizeTimeIntervalGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of YearGroupMembership.
			/// </summary>
			public static YearGroupMembership Year
			{
				get
				{
					YearGroupMembership rule = new YearGroupMembership();
					rule.Name = Resources.YearGroupMembership;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of MonthGroupMembership.
			/// </summary>
			public static MonthGroupMembership Month
			{
				get
				{
					MonthGroupMembership rule = new MonthGroupMembership();
					rule.Name = Resources.MonthGroupMembership;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of DayOfMonthGroupMembership.
			/// </summary>
			public static DayOfMonthGroupMembership DayOfMonth
			{
				get
				{
					DayOfMonthGroupMembership rule = new DayOfMonthGroupMembership();
					rule.Name = Resources.DayOfMonth;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of WeekGroupMembership.
			/// </summary>
			public static WeekGroupMembership Week
			{
				get
				{
					WeekGroupMembership rule = new WeekGroupMembership();
					rule.Name = Resources.WeekGroupMembership;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of DayOfWeekGroupMembership.
			/// </summary>
			public static DayOfWeekGroupMembership DayOfWeek
			{
				get
				{
					DayOfWeekGroupMembership rule = new DayOfWeekGroupMembership();
					rule.Name = Resources.DayOfWeekGroupMembership;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of FixedSizeIntervalGrouping.
			/// </summary>
			public static FixedSizeIntervalGrouping FixedSizeInterval
			{
				get
				{
					FixedSizeIntervalGrouping rule = new FixedSizeIntervalGrouping();
					// The default interval size for date grouping is one day.
					rule.Size = new TimeSpan(1, 0, 0, 0);
					rule.Name = Resources.FixedSizeIntervalGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of VariableSizeIntervalGrouping.
			/// </summary>
			public static VariableSizeIntervalGrouping VariableSizeInterval
			{
				get
				{
					VariableSizeIntervalGrouping rule = new VariableSizeIntervalGrouping();
					rule.Name = Resources.VariableSizeIntervalGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of OutlookIntervalGrouping.
			/// </summary>
			public static OutlookIntervalGrouping Outlook
			{
				get
				{
					OutlookIntervalGrouping rule = new OutlookIntervalGrouping();
					rule.Name = Resources.OutlookIntervalGrouping;
					return rule;
				}
			}

			/// <summary>
			/// Gets a new instance of ConstantGrouping.
			/// </summary>
			public static DataField.ConstantGrouping<DateTime?> Constant
			{
				get
				{
					ConstantGrouping rule = new ConstantGrouping();
					rule.Name = Resources.ConstantIntervalGrouping;
					return rule;
				}
			}
		}

		internal class EqualValueGrouping : DataField.EqualValueGrouping<DateTime?>
		{}

		internal class ConstantGrouping : DataField.ConstantGrouping<DateTime?>
		{}

		#region class VariableSizeTimeIntervalGrouping
		/// <summary>
		/// Variable-size interval grouping applied to the time of day only, so the date part of
		/// each value is ignored.
		/// </summary>
		public sealed class VariableSizeTimeIntervalGrouping : VariableSizeIntervalGrouping
		{
			protected override DateTime MinValue
			{
				// Tick zero stands for midnight, the lowest time of day.
				get { return new DateTime ( 0L ); }
			}

			protected override DateTime MaxValue
			{
				// The upper bound is one tick short of a full day (TimeSpan.TicksPerDay is
				// 864,000,000,000), so every time of day from 00:00:00 up to 23:59:59.9999999
				// falls inside the range.
				get { return new DateTime ( 863999999999L ); }
			}

			protected override double ToNumeric ( DateTime value )
			{
				// Returns only the time of day in ticks, so values from different dates that share
				// a clock time map to the same number. For example, 06:00 gives 216,000,000,000.
				return value.Ticks - value.Date.Ticks;
			}

			protected override IOperand<double> OriginNumericOperandProtected
			{
				// The origin is reduced to its time of day as well, so interval boundaries line up
				// with the values from ToNumeric.
				get { return (NumericLeaf) (double) ( Origin.Ticks - Origin.Date.Ticks ); }
			}

			protected override IOperand<double> TOperandToNumeric ( IOperand<DateTime> operand )
			{
				// The operand is reduced to time of day before conversion to ticks, matching
				// ToNumeric on the expression side.
				return new DateTimeTicks ( new TimeOfDate ( operand ) );
			}

			protected override GroupDefinition CreateGroupFromValue ( object value, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields )
			{
				DataField.IntervalGrouping<DateTime>.IntervalGroupDefinition group = (DataField.IntervalGrouping<DateTime>.IntervalGroupDefinition) base.CreateGroupFromValue ( value, sortDirection, formatStringExpander, dataFields );

				// A null group has no start or end, so it is built with the constructor that takes
				// no bounds.
				if ( group.IsNullGroup () )
					return new DateTimeIntervalGroup ( ConversionFunction, group.FormatStringExpander, dataFields, group.GetOpenEndPoint (), this );

				// The base group is rebuilt as a DateTimeIntervalGroup so that Belongs ignores the
				// date and the From and To macros show times rather than full dates.
				return new DateTimeIntervalGroup ( group.GetStart (), group.GetEnd (), ConversionFunction, sortDirection, group.FormatStringExpander, dataFields, group.GetOpenEndPoint (), MinValue, MaxValue, this );
			}

			protected override Control GetInputControlsInternal ()
			{
				DateTimeVariableSizeTimeIntervalGroupMembershipControl control = new DateTimeVariableSizeTimeIntervalGroupMembershipControl ();
				control.GroupMembership = this;
				return control;
			}
		}
		#endregion

		#region class DateTimeIntervalGroup
		private sealed partial class DateTimeIntervalGroup : DataField.IntervalGrouping<DateTime>.IntervalGroupDefinition
		{
			public DateTimeIntervalGroup ( ConversionFunction<DateTime?> conversionFunction, FormatStringExpander formatStringExpander, DataFieldCollection dataFields, EndPoint openEndPoint, GroupMembershipBase owner ) : base ( conversionFunction, formatStringExpander, dataFields, openEndPoint, owner )
			{
			}

			public
			override
			bool Belongs ( Object value )
			{
				// Anything that is not a DateTime? becomes null, so the base check treats it as a
				// missing value.
				value = value is DateTime? ? (DateTime?) value : null;
				// The date part is subtracted so that only the time of day is compared against the
				// interval bounds, which are stored on day zero. For example, 2:30 PM on any date
				// becomes 0001-01-01 14:30.
				if ( !( value == null ) )
					value = ( (DateTime?) value ).Value.AddTicks ( - ( (DateTime) value ).Date.Ticks );

				return base.Belongs ( value );
			}

			protected override void ExpandMacro ( ref FormatStringExpander.IRenderableItem item, FormatStringExpander.Token token, CultureInfo culture )
			{
				String s = null;

				if ( token.Value == "From" )
				{
					// In descending order the group's end comes first, so "From" shows the end and
					// "To" shows the start. The label then reads in the same direction as the
					// sort.
					if ( this.GetSortDirection () == SortDirection.Ascending )
						s = this.ExpandFormat ( this.GetStart ().ToLongTimeString () );
					else
						s = this.ExpandFormat ( this.GetEnd ().ToLongTimeString () );
				}
				else if ( token.Value == "To" )
				{
					if ( this.GetSortDirection () == SortDirection.Ascending )
						s = this.ExpandFormat ( this.GetEnd ().ToLongTimeString () );
					else
						s = this.ExpandFormat ( this.GetStart ().ToLongTimeString () );
				}

				// Tokens other than From and To leave s null and the item untouched.
				if ( s != null )
				{
					// A text item is created only when none exists yet. An existing item keeps its
					// type and gets only its value replaced.
					if ( item == null )
						item = new FormatStringExpander.TextItem ();

					item.Value = s;
				}
			}
		}
		#endregion class DateTimeIntervalGroup
	}
}
