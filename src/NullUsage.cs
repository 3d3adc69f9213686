namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Defines how null values are used.
	/// </summary>
	public enum NullUsage
	{
		/// <summary>
		/// Null values are ignored.
		/// </summary>
		Ignore = 0,

		/// <summary>
		/// Null values are replaced by a value.
		/// </summary>
		AssumeValue = 1,
	}
}
