namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// A set of 26 predefined variable date/time types for <see cref="VariableDateTime"/> values.
	/// </summary>
	public enum PresetVariableDateTimes
	{
		/// <summary>
		/// A fixed date or time.
		/// </summary>
		VariableDateFixed,
		
		/// <summary>
		/// The date and time one minute prior to the current date and time.
		/// </summary>
		VariableDateLastMinute,
		
		/// <summary>
		/// The date and time one minute after the current date and time.
		/// </summary>
		VariableDateNextMinute,
		
		/// <summary>
		/// The date and time one hour prior to the current date and time.
		/// </summary>
		VariableDateLastHour,
		
		/// <summary>
		/// The date and time one hour after the current date and time.
		/// </summary>
		VariableDateNextHour,
		
		/// <summary>
		/// The current date, with the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateToday,
		
		/// <summary>
		/// The day prior to the current date, with the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateYesterday,
		
		/// <summary>
		/// The day after the current date, with time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateTomorrow,
		
		/// <summary>
		/// The date one month prior to the current date, with its day set to the first day of the month and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateLastMonth,
		
		/// <summary>
		/// The date one month after the current date, with its day set to the first day of the month and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateNextMonth,
		
		/// <summary>
		///  The date one week prior to the current date, with the `day' property set to Sunday and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateLastWeek,
		
		/// <summary>
		///  The date one week after the current date, with the `day' property set to Sunday and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateNextWeek,
		
		/// <summary>
		/// The date one quarter-year prior to the current date, with its day set to the first day of the month that marks the commencement of that quarter and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateLastQuarter,
		
		/// <summary>
		///  The date one quarter-year after the current date, with its day set to the first day of the month that marks the commencement of that quarter and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateNextQuarter,
		
		/// <summary>
		/// The date one year prior to the current date, with its day set to the first day of January and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateLastYear,
		
		/// <summary>
		///  The date one year after the current date, with its day set to the first day of January and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateNextYear,
		
		/// <summary>
		/// A specified number of minutes prior to the current date and time.
		/// </summary>
		VariableDateXMinutesAgo,
		
		/// <summary>
		/// A specified number of minutes after the current date and time.
		/// </summary>
		VariableDateXMinutesFromNow,
		
		/// <summary>
		/// A specified number of hours prior to the current date and time.
		/// </summary>
		VariableDateXHoursAgo,
		
		/// <summary>
		/// A specified number of hours after the current date and time.
		/// </summary>
		VariableDateXHoursFromNow,
		
		/// <summary>
		///  A specified number of days prior to the current date, with the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateXDaysAgo,
		
		/// <summary>
		/// A specified number of days after the current date, with the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateXDaysFromNow,
		
		/// <summary>
		/// A specified number of months prior to the current date, with the `day' property set to the first day of the month and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateXMonthsAgo,
		
		/// <summary>
		/// A specified number of months after the current date, with the `day' property set to the first day of the month and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateXMonthsFromNow,
		
		/// <summary>
		/// A specified number of years prior to the current date, with its day set to the first day of January and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateXYearsAgo,
		
		/// <summary>
		/// A specified number of years after the current date, with its day set to the first day of January and the time of day set to 12:00:00 midnight.
		/// </summary>
		VariableDateXYearsFromNow
	}
}
