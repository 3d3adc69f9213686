using System;
using System.Globalization;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// two date/time values are in the same week.</summary>
	public sealed class DateTimeSameWeek : BinaryOperation<bool, DateTime> {
		/// <summary>Creates a new instance of a DateTimeSameWeek.</summary>
		public DateTimeSameWeek() { }

		/// <summary>Creates a new instance of a DateTimeSameWeek.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is
		/// the basis of this DateTimeSameWeek.</param>
		/// <param name="value">The DateTime that will be compared to the
		/// data field to find the DateTimeSameWeek.</param>
		public DateTimeSameWeek(DateTimeDataField field, DateTime value) : base(field, value) { }

		/// <summary>Creates a new instance of a DateTimeSameWeek.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeSameWeek(IOperand<DateTime> leftHandOperand, IOperand<DateTime> rightHandOperand)
			: base(leftHandOperand, rightHandOperand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.SameWeek; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			// Week numbers use the current culture's week rule and first day of week. The same two
			// dates can therefore match under one culture and not under another.
			Calendar calendar = new GregorianCalendar();
			CalendarWeekRule weekRule = CultureInfo.CurrentCulture.DateTimeFormat.CalendarWeekRule;
			DayOfWeek firstDayOfWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

			DateTime left = LeftHandOperand.GetTypedValue(dataRow);
			DateTime right = RightHandOperand.GetTypedValue(dataRow);

			int k = calendar.GetWeekOfYear(left, weekRule, firstDayOfWeek);
			int j = calendar.GetWeekOfYear(right, weekRule, firstDayOfWeek);

			// Week numbers are compared modulo 52, so week 53 counts as equal to week 1 and week
			// 52 as equal to week 0.
			if (j % 52 == k % 52) {
				int leftOffset = ((int)left.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
				int rightOffset = ((int)right.DayOfWeek - (int)firstDayOfWeek + 7) % 7;

				// Equal week numbers also need the dates to share the same week start. Without
				// this, week 5 of one year would match week 5 of any other year.
				return left.Date.AddDays(-leftOffset) == right.Date.AddDays(-rightOffset);
			}

			return false;
		}
	}
}
