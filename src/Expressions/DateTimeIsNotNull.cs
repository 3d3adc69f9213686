using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// the data field for a given dataRow is not null.</summary>
	public sealed class DateTimeIsNotNull : UnaryOperation<bool, DateTime> {
		/// <summary>Creates a new instance of a DateTimeIsNotNull.</summary>
		public DateTimeIsNotNull() { }

		/// <summary>Creates a new instance of a DateTimeIsNotNull.</summary>
		/// <param name="field">The <see cref="DateTimeDataField"/> that is the
		/// basis of this DateTimeIsNotNull.</param>
		public DateTimeIsNotNull(DateTimeDataField field) : base(field) { }

		/// <summary>Creates a new instance of a DateTimeIsNotNull.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public DateTimeIsNotNull(IOperand<DateTime> operand) : base(operand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.IsNotNull; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			// The untyped GetValue is checked rather than GetTypedValue, because a DateTime value
			// itself can never be null. This is the exact negation of the IsNull check.
			return (Operand.GetValue(dataRow) != null);
		}
	}
}
