using System;


namespace SysaVo.WinForms.Data.Expressions
{
	#region NumericCondition

	/// <summary>
	/// Represents a condition built to compare a numeric value with a data field or with another numeric value.
	/// </summary>
	[Serializable]
	public class NumericCondition : Condition<double>
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the NumericCondition class.
		/// </summary>
		public NumericCondition() : base() {}
		#endregion
	}
	#endregion
}
