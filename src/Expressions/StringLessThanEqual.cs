using System;
using System.Data;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringLessThanEqual

	/// <summary>
	/// Represents a condition built to check whether a string case-sensitively or case-insensitively is less than or equal to another string.
	/// </summary>
	[Serializable]
	public sealed class StringLessThanEqual : StringComparison
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringLessThanEqual object.
		/// </summary>
		public StringLessThanEqual() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringLessThanEqual object using the specified data field and expression value.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		/// <param name="value">The value to compare DataField with.</param>
		public StringLessThanEqual(StringDataField field, string value) : base(field, value) {}
		/// <summary>
		/// Instantiates a new instance of the StringLessThanEqual object using the specified left- and right-hand side operands.
		/// </summary>
		public StringLessThanEqual(IOperand<string> leftHandOperand, IOperand<string> rightHandOperand) : base(leftHandOperand, rightHandOperand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the LessThanEqual constant telling how to compare the strings.
		/// </summary>
		protected override string OperationID { get {return LessThanEqual;} }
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
			// This overload compares under the current culture. Two nulls give true, and a null
			// left side is always at most any right side.
			return string.Compare(left, right, IgnoreCase) <= 0;
		}
		#endregion
	}
	#endregion
}
