using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// two date/time values are in the same month.</summary>
	public sealed class DateTimeSameMonth : BinaryOperation<bool, DateTime> {
		/// <summary>Creates a new instance of a DateTimeSameMonth.</summary>
		public DateTimeSameMonth() { }

		/// <summary>Creates a new instance of a DateTimeSameMonth.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is
		/// the basis of this DateTimeSameMonth.</param>
		/// <param name="value">The DateTime that will be compared to the
		/// data field to find the DateTimeSameMonth.</param>
		public DateTimeSameMonth(DateTimeDataField field, DateTime value) : base(field, value) { }

		/// <summary>Creates a new instance of a DateTimeSameMonth.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeSameMonth(IOperand<DateTime> leftHandOperand, IOperand<DateTime> rightHandOperand)
			: base(leftHandOperand, rightHandOperand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.SameMonth; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			// Only Month and Year are read, so the time of day and the Kind have no effect on the
			// result.
			DateTime left = LeftHandOperand.GetTypedValue(dataRow);
			DateTime right = RightHandOperand.GetTypedValue(dataRow);
			// The month is compared first. The year must also match, so March of one year never
			// matches March of another year.
			if (left.Month == right.Month)
				return left.Year == right.Year;

			return false;
		}
	}
}
