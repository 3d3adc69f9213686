using System;
using System.Data;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringLessThan

	/// <summary>
	/// Represents a condition built to check whether a string case-sensitively or case-insensitively is less than another string.
	/// </summary>
	[Serializable]
	public sealed class StringLessThan : StringComparison
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringLessThan object.
		/// </summary>
		public StringLessThan() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringLessThan object using the specified data field and expression value.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		/// <param name="value">The value to compare DataField with.</param>
		public StringLessThan(StringDataField field, string value) : base(field, value) {}
		/// <summary>
		/// Instantiates a new instance of the StringLessThan object using the specified left- and right-hand side operands.
		/// </summary>
		public StringLessThan(IOperand<string> leftHandOperand, IOperand<string> rightHandOperand) : base(leftHandOperand, rightHandOperand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the LessThan constant telling how to compare the strings.
		/// </summary>
		protected override string OperationID { get {return LessThan;} }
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
			// This overload compares under the current culture. Null sorts first, so a null left
			// side is less than any non-null right side, and two nulls are not less than each
			// other.
			return string.Compare(left, right, IgnoreCase) < 0;
		}
		#endregion
	}
	#endregion
}
