using System;


namespace SysaVo.WinForms.Data.Expressions
{
	#region DateTimeCondition

	/// <summary>
	/// Represents a condition built to compare a DateTime value with a data field or with another DateTime value.
	/// </summary>
	[Serializable]
	public class DateTimeCondition : Condition<DateTime>
	{
		#region Construction
		/// <summary>
		/// Instantiates a new instance of the DateTimeCondition class.
		/// </summary>
		public DateTimeCondition() : base() {}
		#endregion
	}
	#endregion
}
