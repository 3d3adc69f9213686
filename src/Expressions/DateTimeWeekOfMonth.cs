using System;
using System.Globalization;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a double value by extracting the week
	/// part of the month from a date.</summary>
	public sealed class DateTimeWeekOfMonth : UnaryOperation<double, DateTime> {
		/// <summary>Creates a new instance of a DateTimeWeekOfMonth.</summary>
		public DateTimeWeekOfMonth() { }

		/// <summary>Creates a new instance of a DateTimeWeekOfMonth.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is the
		/// basis of this DateTimeWeekOfMonth.</param>
		public DateTimeWeekOfMonth(DateTimeDataField field) : base(field) { }

		/// <summary>Creates a new instance of a DateTimeWeekOfMonth.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeWeekOfMonth(IOperand<DateTime> operand) : base(operand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.WeekOfMonth; }
		}

		/// <summary>Returns the double Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override double GetTypedValue(object dataRow) {
			return GetWeekOfMonth(new GregorianCalendar(), Operand.GetTypedValue(dataRow));
		}

		/// <summary>The week of the month of the date in the given calendar; the week grouping of
		/// <see cref="DateTimeDataField"/> computes its keys with it too.</summary>
		internal static int GetWeekOfMonth(Calendar calendar, DateTime date) {
			// The current culture's week rule and first day of week decide where weeks break, so
			// the result can differ between cultures.
			CalendarWeekRule weekRule = CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule;
			DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			// The week of year of the first day of the month is subtracted, so the first day of a
			// month always gives 1. For example, a date in year week 10 whose month starts in week
			// 9 gives 10 - 9 + 1 = 2.
			int week = calendar.GetWeekOfYear(date, weekRule, firstDayOfWeek);
			int firstWeek = calendar.GetWeekOfYear(date.AddDays(1 - date.Day), weekRule, firstDayOfWeek);
			// In January the first day may still belong to the prior year's last week.
			if (firstWeek > week)
				firstWeek = 0;
			return ((week - firstWeek) + 1);
		}
	}
}
