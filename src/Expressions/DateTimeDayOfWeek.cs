using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a double value by extracting the day
	/// part of the week from a date.</summary>
	public sealed class DateTimeDayOfWeek : UnaryOperation<double, DateTime> {
		/// <summary>Creates a new instance of a DateTimeDayOfWeek.</summary>
		public DateTimeDayOfWeek() { }

		/// <summary>Creates a new instance of a DateTimeDayOfWeek.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is the
		/// basis of this DateTimeDayOfWeek.</param>
		public DateTimeDayOfWeek(DateTimeDataField field) : base(field) { }

		/// <summary>Creates a new instance of a DateTimeDayOfWeek.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeDayOfWeek(IOperand<DateTime> operand) : base(operand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.DayOfWeek; }
		}

		/// <summary>Returns the double Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override double GetTypedValue(object dataRow) {
			DateTime date = Operand.GetTypedValue(dataRow);
			// The enum value is used as a number, so Sunday is 0 and Saturday is 6 whatever the
			// culture's first day of week. It is returned as a double.
			return (int)date.DayOfWeek;
		}
	}
}
