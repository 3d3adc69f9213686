using System;
using System.Data;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringIsNotNull

	/// <summary>
	/// Represents a condition built to check whether a string is not null.
	/// </summary>
	[Serializable]
	public sealed class StringIsNotNull : UnaryOperation<bool , string>
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringIsNotNull object.
		/// </summary>
		public StringIsNotNull() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringIsNotNull object using the specified data field.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		public StringIsNotNull(StringDataField field) : base(field) {}
		/// <summary>
		/// Instantiates a new instance of the StringIsNotNull object using the specified IOperand object.
		/// </summary>
		/// <param name="operand">A reference to an IOperand&lt;string&gt; object that provides value.</param>
		public StringIsNotNull(IOperand<string> operand) : base(operand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the IsNotNull constant telling how to make null operation.
		/// </summary>
		protected override string OperationID { get {return IsNotNull;} }
		#endregion
		#region IOperand members
		/// <summary>
		/// Returns the value of the operator/operand.
		/// </summary>
		/// <param name="dataRow">The DataRow object containing the actual data values.</param>
		/// <returns>The result of comparing the values of the operand value and null.</returns>
		public override bool GetTypedValue(object dataRow)
		{
			// Reads the untyped value and tests only for a null reference. An empty string counts
			// as not null and gives true.
			return Operand.GetValue(dataRow)!=null;
		}
		#endregion
	}
	#endregion
}
