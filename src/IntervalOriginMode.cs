namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Defines where intervals start.
	/// </summary>
	public enum IntervalOriginMode
	{
		/// <summary>
		/// Intervals start at a fixed value.
		/// </summary>
		Fixed = 0,

		/// <summary>
		/// Intervals start at the first record.
		/// </summary>
		FirstRecord = 1,
	}
}
