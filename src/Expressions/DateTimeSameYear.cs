using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// two date/time values are in the same year.</summary>
	public sealed class DateTimeSameYear : BinaryOperation<bool, DateTime> {
		/// <summary>Creates a new instance of a DateTimeSameYear.</summary>
		public DateTimeSameYear() { }

		/// <summary>Creates a new instance of a DateTimeSameYear.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is
		/// the basis of this DateTimeSameYear.</param>
		/// <param name="value">The DateTime that will be compared to the
		/// data field to find the DateTimeSameYear.</param>
		public DateTimeSameYear(DateTimeDataField field, DateTime value) : base(field, value) { }

		/// <summary>Creates a new instance of a DateTimeSameYear.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeSameYear(IOperand<DateTime> leftHandOperand, IOperand<DateTime> rightHandOperand)
			: base(leftHandOperand, rightHandOperand) { }

		/// <summary>
		/// The ID marks this as the same-year operation, so that this instance is told apart from
		/// the other comparisons on the same field.
		/// </summary>
		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.SameYear; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			// Only the calendar year is compared. The 31st of December and the 1st of January of
			// the next year give false even though they are one day apart. The time of day and the
			// Kind are ignored.
			return LeftHandOperand.GetTypedValue(dataRow).Year ==
				RightHandOperand.GetTypedValue(dataRow).Year;
		}
	}
}
