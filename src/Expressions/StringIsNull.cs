using System;
using System.Data;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringIsNull

	/// <summary>
	/// Represents a condition built to check whether a string is null.
	/// </summary>
	[Serializable]
	public sealed class StringIsNull : UnaryOperation<bool , string>
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringIsNull object.
		/// </summary>
		public StringIsNull() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringIsNull object using the specified data field.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		public StringIsNull(StringDataField field) : base(field) {}
		/// <summary>
		/// Instantiates a new instance of the StringIsNull object using the specified IOperand object.
		/// </summary>
		/// <param name="operand">A reference to an IOperand&lt;string&gt; object that provides value.</param>
		public StringIsNull(IOperand<string> operand) : base(operand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the IsNull constant telling how to make null operation.
		/// </summary>
		protected override string OperationID { get {return IsNull;} }
		#endregion
		#region IOperand members
		/// <summary>
		/// Returns the value of the operator/operand.
		/// </summary>
		/// <param name="dataRow">The DataRow object containing the actual data values.</param>
		/// <returns>The result of comparing the values of the operand value and null.</returns>
		public override bool GetTypedValue(object dataRow)
		{
			// Reads the untyped value and tests only for a null reference. An empty string is not
			// null, so it gives false.
			return Operand.GetValue(dataRow)==null;
		}
		#endregion
	}
	#endregion
}
