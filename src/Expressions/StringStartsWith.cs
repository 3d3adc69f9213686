using System;
using System.Data;
using System.Globalization;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringStartsWith

	/// <summary>
	/// Represents a condition built to check whether a string case-sensitively or case-insensitively begins with one or several characters.
	/// </summary>
	[Serializable]
	public sealed class StringStartsWith : StringComparison
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringStartsWith object.
		/// </summary>
		public StringStartsWith() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringStartsWith object using the specified data field and expression value.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		/// <param name="value">The value to compare DataField with.</param>
		public StringStartsWith(StringDataField field, string value) : base(field, value) {}
		/// <summary>
		/// Instantiates a new instance of the StringStartsWith object using the specified left- and right-hand side operands.
		/// </summary>
		public StringStartsWith(IOperand<string> leftHandOperand, IOperand<string> rightHandOperand) : base(leftHandOperand, rightHandOperand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the StartsWith constant telling how to compare the strings.
		/// </summary>
		protected override string OperationID { get {return StartsWith;} }
		#endregion
		#region IOperand members
		/// <summary>
		/// Returns the value of the operator/operand.
		/// </summary>
		/// <param name="dataRow">The DataRow object containing the actual data values.</param>
		/// <returns>A value indicating if left-hand side operand begins with the right-hand side operand.</returns>
		public override bool GetTypedValue(object dataRow)
		{
			// Stays false unless both values are present.
			bool	result;
			string	left , right;

			result = false;
			left  = LeftHandOperand.GetTypedValue(dataRow);
			right = RightHandOperand.GetTypedValue(dataRow);
			// StartsWith throws on a null argument, so a null on either side makes the result
			// false rather than throwing. An empty right value matches any non-null left value.
			if (left != null && right != null)
				result = left.StartsWith(right, IgnoreCase, CultureInfo.CurrentCulture);
			// Returns false when either operand is null.
			return result;
		}
		#endregion
	}
	#endregion
}
