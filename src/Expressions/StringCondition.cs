using System;


namespace SysaVo.WinForms.Data.Expressions
{
	#region StringCondition

	/// <summary>
	/// Represents a condition built to compare a string with a data field or with another string.
	/// </summary>
	[Serializable]
	public class StringCondition : Condition<string>
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the StringCondition class.
		/// </summary>
		public StringCondition() : base() {}
		#endregion
	}
	#endregion
}
