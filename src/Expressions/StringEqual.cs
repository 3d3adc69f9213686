using System;
using System.Data;
using System.Globalization;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringEqual

	/// <summary>
	/// Represents a condition built to check a string case-sensitively or case-insensitively equal another string.
	/// </summary>
	[Serializable]
	public sealed class StringEqual : StringComparison
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringEqual object.
		/// </summary>
		public StringEqual() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringEqual object using the specified data field and expression value.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		/// <param name="value">The value to compare DataField with.</param>
		public StringEqual(StringDataField field, string value) : base(field, value) {}
		/// <summary>
		/// Instantiates a new instance of the StringEqual object using the specified left- and right-hand side operands.
		/// </summary>
		public StringEqual(IOperand<string> leftHandOperand, IOperand<string> rightHandOperand) : base(leftHandOperand, rightHandOperand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the Equal constant telling how to compare the strings.
		/// </summary>
		protected override string OperationID { get {return Equal;} }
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
			// Null sorts before any string and two nulls compare equal, so null equals null here.
			// The current culture decides case folding, so results can vary with the thread's
			// culture.
			return string.Compare(left, right, IgnoreCase, CultureInfo.CurrentCulture) == 0;
		}
		#endregion
	}
	#endregion
}
