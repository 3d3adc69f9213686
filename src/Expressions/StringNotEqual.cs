using System;
using System.Data;
using System.Globalization;



namespace SysaVo.WinForms.Data.Expressions
{
	#region StringNotEqual

	/// <summary>
	/// Represents a condition built to check a string case-sensitively or case-insensitively not equal another string.
	/// </summary>
	[Serializable]
	public sealed class StringNotEqual : StringComparison
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringNotEqual object.
		/// </summary>
		public StringNotEqual() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringNotEqual object using the specified data field and expression value.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		/// <param name="value">The value to compare DataField with.</param>
		public StringNotEqual(StringDataField field, string value) : base(field, value) {}
		/// <summary>
		/// Instantiates a new instance of the StringNotEqual object using the specified left- and right-hand side operands.
		/// </summary>
		public StringNotEqual(IOperand<string> leftHandOperand, IOperand<string> rightHandOperand) : base(leftHandOperand, rightHandOperand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the NotEqual constant telling how to compare the strings.
		/// </summary>
		protected override string OperationID { get {return NotEqual;} }
		#endregion
		#region IOperand members
		/// <summary>
		/// Returns the value of the operator/operand.
		/// </summary>
		/// <param name="dataRow">The DataRow object containing the actual data values.</param>
		/// <returns>The result of comparing the values of the left- and right-hand side operands.</returns>
		public override bool GetTypedValue(object dataRow)
		{
			// Both operands are read from the same row before the comparison.
			string left , right;

			left  = LeftHandOperand.GetTypedValue(dataRow);
			right = RightHandOperand.GetTypedValue(dataRow);
			// This is the exact negation of StringEqual. Null against a non-null string counts as
			// not equal, and two nulls are equal, so this returns false for them.
			return string.Compare(left, right, IgnoreCase, CultureInfo.CurrentCulture) != 0;
		}
		#endregion
	}
	#endregion
}
