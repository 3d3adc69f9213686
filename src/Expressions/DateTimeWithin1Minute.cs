using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// two date/time values are within 1 minute of each other.</summary>
	public sealed class DateTimeWithin1Minute : BinaryOperation<bool, DateTime> {
		/// <summary>Creates a new instance of a DateTimeWithin1Minute.</summary>
		public DateTimeWithin1Minute() { }

		/// <summary>Creates a new instance of a DateTimeWithin1Minute.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is the
		/// basis of this DateTimeWithin1Minute.</param>
		/// <param name="value">The DateTime that will be compared to the
		/// data field to find the DateTimeWithin1Minute.</param>
		public DateTimeWithin1Minute(DateTimeDataField field, DateTime value) : base(field, value) { }

		/// <summary>Creates a new instance of a DateTimeWithin1Minute.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeWithin1Minute(IOperand<DateTime> leftHandOperand, IOperand<DateTime> rightHandOperand)
			: base(leftHandOperand, rightHandOperand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.Within1Minute; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			DateTime left = LeftHandOperand.GetTypedValue(dataRow);
			DateTime right = RightHandOperand.GetTypedValue(dataRow);
			// The absolute value makes the order of the operands irrelevant, so left can fall
			// before or after right.
			TimeSpan difference = right.Subtract(left);
			// TotalMinutes keeps fractions and the bound is inclusive. Exactly 60 seconds apart
			// gives true, and 60.5 seconds apart gives false.
			return Math.Abs(difference.TotalMinutes) <= 1;
		}
	}
}
