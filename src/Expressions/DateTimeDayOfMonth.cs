using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a double value by extracting the day
	/// part of the month from a date.</summary>
	public sealed class DateTimeDayOfMonth : UnaryOperation<double, DateTime> {
		/// <summary>Creates a new instance of a DateTimeDayOfMonth.</summary>
		public DateTimeDayOfMonth() { }

		/// <summary>Creates a new instance of a DateTimeDayOfMonth.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is the
		/// basis of this DateTimeDayOfMonth.</param>
		public DateTimeDayOfMonth(DateTimeDataField field) : base(field) { }

		/// <summary>Creates a new instance of a DateTimeDayOfMonth.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeDayOfMonth(IOperand<DateTime> operand) : base(operand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.DayOfMonth; }
		}

		/// <summary>Returns the double Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override double GetTypedValue(object dataRow) {
			DateTime date = Operand.GetTypedValue(dataRow);
			// The result ranges from 1 up to the month's length, at most 31. It is returned as a
			// double to fit the numeric operand type.
			return date.Day;
		}
	}
}
