using System;
using System.Data;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringContains

	/// <summary>
	/// Represents a condition built to check whether a string case-sensitively or case-insensitively contains one or several characters.
	/// </summary>
	[Serializable]
	public sealed class StringContains : StringComparison
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringContains object.
		/// </summary>
		public StringContains() : base() {}
		/// <summary>
		/// Instantiates a new instance of the StringContains object using the specified data field and expression value.
		/// </summary>
		/// <param name="field">A reference to an instance of the StringDataField object that provides values.</param>
		/// <param name="value">The value to compare DataField with.</param>
		public StringContains(StringDataField field, string value) : base(field, value) {}
		/// <summary>
		/// Instantiates a new instance of the StringContains object using the specified left- and right-hand side operands.
		/// </summary>
		public StringContains(IOperand<string> leftHandOperand, IOperand<string> rightHandOperand) : base(leftHandOperand, rightHandOperand) {}
		#endregion
		#region Interface
		/// <summary>
		/// Returns the Contains constant telling how to compare the strings.
		/// </summary>
		protected override string OperationID { get {return Contains;} }
		#endregion
		#region IOperand members
		/// <summary>
		/// Returns the value of the operator/operand.
		/// </summary>
		/// <param name="dataRow">The DataRow object containing the actual data values.</param>
		/// <returns>The result of comparing the values of the left- and right-hand side operands.</returns>
		public override bool GetTypedValue(object dataRow)
		{
			// Stays false unless both values are present.
			bool	result;
			string	left , right;

			result = false;
			left  = LeftHandOperand.GetTypedValue(dataRow);
			right = RightHandOperand.GetTypedValue(dataRow);
			// Contains throws on a null argument, so a null on either side gives false. An empty
			// right value is contained in any non-null left value.
			if (left != null && right != null)
			{
				// String.Contains has no case option here, so both sides are lowered first.
				// ToLower uses the current culture, and Contains then matches ordinally, so "ABC"
				// contains "b" when case is ignored.
				if (IgnoreCase)
					result = left.ToLower().Contains(right.ToLower());
				else
					result = left.Contains(right);
			}
			return result;
		}
		#endregion
	}
	#endregion
}
