namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines date/time levels for filtering date/time data fields.
	/// </summary>
	public enum DateTimeLevel
	{
		/// <summary>
		/// Exact time.
		/// </summary>
		ExactTime,
		
		/// <summary>
		/// Time of day.
		/// </summary>
		Time,
		
		/// <summary>
		/// Day.
		/// </summary>
		Day,
		
		/// <summary>
		/// Day of month.
		/// </summary>
		DayOfMonth,
		
		/// <summary>
		/// Month of year.
		/// </summary>
		MonthOfYear,
		
		/// <summary>
		/// Year.
		/// </summary>
		Year,
		
		/// <summary>
		/// Month and year.
		/// </summary>
		MonthAndYear
	}
}
