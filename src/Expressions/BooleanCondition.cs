using System;


namespace SysaVo.WinForms.Data.Expressions
{
	#region BooleanCondition

	/// <summary>
	/// Represents a condition built to compare a boolean value with a data field or with another boolean value.
	/// </summary>
	[Serializable]
	public class BooleanCondition : Condition<bool>
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the BooleanCondition class.
		/// </summary>
		public BooleanCondition() : base() {}
		#endregion
	}
	#endregion
}
