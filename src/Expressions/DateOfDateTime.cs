using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a value by extracting the date
	/// portion of a date.</summary>
	public sealed class DateOfDateTime : UnaryOperation<DateTime, DateTime> {
		/// <summary>Creates a new instance of a DateOfDateTime.</summary>
		public DateOfDateTime() { }

		/// <summary>Creates a new instance of a DateOfDateTime.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is
		/// the basis of this DateOfDateTime.</param>
		public DateOfDateTime(DateTimeDataField field) : base(field) { }

		/// <summary>Creates a new instance of a DateOfDateTime.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateOfDateTime(IOperand<DateTime> operand) : base(operand) { }

		/// <summary>Returns the DateOfDateTime Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override DateTime GetTypedValue(object dataRow) {
			// The time of day is set to midnight and the Kind is kept, so 14:35 on a given day and
			// 00:00 on that day give the same value. Rows can then be grouped or compared by
			// calendar day alone.
			DateTime date = Operand.GetTypedValue(dataRow);
			return date.Date;
		}

		/// <summary>
		/// The ID marks this as the date-part operation, so that this instance is told apart from
		/// other operations built on the same field.
		/// </summary>
		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.DateOfDateTime; }
		}
	}
}
