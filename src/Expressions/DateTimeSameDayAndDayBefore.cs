using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// two date/time values are within 1 day of each other.</summary>
	/// <remarks>That is to say, the left hand side is within 1 day before the right hand side.</remarks>
	public sealed class DateTimeSameDayAndDayBefore : BinaryOperation<bool, DateTime> {
		/// <summary>Creates a new instance of a DateTimeSameDayAndDayBefore.</summary>
		public DateTimeSameDayAndDayBefore() { }

		/// <summary>Creates a new instance of a DateTimeSameDayAndDayBefore.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is
		/// the basis of this DateTimeSameDayAndDayBefore.</param>
		/// <param name="value">The DateTime that will be compared to the
		/// data field to find the DateTimeSameDayAndDayBefore.</param>
		public DateTimeSameDayAndDayBefore(DateTimeDataField field, DateTime value) : base(field, value) { }

		/// <summary>Creates a new instance of a DateTimeSameDayAndDayBefore.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeSameDayAndDayBefore(IOperand<DateTime> leftHandOperand, IOperand<DateTime> rightHandOperand)
			: base(leftHandOperand, rightHandOperand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.SameDayAndDayBefore; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			DateTime left = LeftHandOperand.GetTypedValue(dataRow);
			DateTime right = RightHandOperand.GetTypedValue(dataRow);
			// The difference is right minus left, so the operand order matters here, unlike the
			// "within" operations.
			// Calendar days are counted, as in SQL, so Mon 23:00 and Wed 01:00 are 2 days apart.
			TimeSpan difference = right.Date.Subtract(left.Date);
			int days = difference.Days;
			// The result is true only when the whole-day count is 0 or 1. A gap of 2 days or more
			// gives false.
			if (days != 1)
				return days == 0;

			return true;
		}
	}
}
