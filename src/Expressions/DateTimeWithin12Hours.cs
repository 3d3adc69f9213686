using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// two date/time values are within 12 hours of each other.</summary>
	public sealed class DateTimeWithin12Hours : BinaryOperation<bool, DateTime> {
		/// <summary>Creates a new instance of a DateTimeWithin12Hours.</summary>
		public DateTimeWithin12Hours() { }

		/// <summary>Creates a new instance of a DateTimeWithin12Hours.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is the basis
		/// of this DateTimeWithin12Hours.</param>
		/// <param name="value">The DateTime that will be compared to the
		/// data field to find the DateTimeWithin12Hours.</param>
		public DateTimeWithin12Hours(DateTimeDataField field, DateTime value) : base(field, value) { }

		/// <summary>Creates a new instance of a DateTimeWithin12Hours.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeWithin12Hours(IOperand<DateTime> leftHandOperand, IOperand<DateTime> rightHandOperand)
			: base(leftHandOperand, rightHandOperand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.Within12Hours; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			DateTime left = LeftHandOperand.GetTypedValue(dataRow);
			DateTime right = RightHandOperand.GetTypedValue(dataRow);
			// The absolute value makes the order of the operands irrelevant, so left can fall
			// before or after right.
			TimeSpan difference = right.Subtract(left);
			// TotalHours keeps fractions and the bound is inclusive. Exactly 12 hours apart gives
			// true, and 12 hours 1 minute apart gives false.
			return Math.Abs(difference.TotalHours) <= 12;
		}
	}
}
