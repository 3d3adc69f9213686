using System;


namespace SysaVo.WinForms.Data.Expressions
{
	#region TimeSpanCondition

	/// <summary>
	/// Represents a condition built to compare a TimeSpan value with a data field or with another TimeSpan value.
	/// </summary>
	[Serializable]
	public class TimeSpanCondition : Condition<TimeSpan>
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the TimeSpanCondition class.
		/// </summary>
		public TimeSpanCondition() : base() {}
		#endregion
	}
	#endregion
}
