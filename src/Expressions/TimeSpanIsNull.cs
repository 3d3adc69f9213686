using System;

namespace SysaVo.WinForms.Data.Expressions {
	/// <summary>Provides a boolean value by determination if
	/// the data field for a given dataRow is null.</summary>
	public sealed class TimeSpanIsNull : UnaryOperation<bool, TimeSpan> {
		/// <summary>Creates a new instance of a TimeSpanIsNull.</summary>
		public TimeSpanIsNull() { }

		/// <summary>Creates a new instance of a TimeSpanIsNull.</summary>
		/// <remarks>This form of the constructor creates an operation from a compound expression.</remarks>
		public TimeSpanIsNull(IOperand<TimeSpan> operand) : base(operand) { }

		protected override string OperationID {
			get { return SysaVo.WinForms.Data.Expressions.OperationBase.IsNull; }
		}

		/// <summary>Returns the boolean Value of the operand for the dataRow passed in.</summary>
		/// <remarks>This is just the overloaded version that takes a <see cref="T:System.Data.DataRow"/>.</remarks>
		public override bool GetTypedValue(object dataRow) {
			// The untyped GetValue is checked rather than GetTypedValue, because a TimeSpan value
			// itself can never be null.
			return (Operand.GetValue(dataRow) == null);
		}
	}
}
