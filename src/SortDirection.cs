namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Defines the sort direction.
	/// </summary>
	public enum SortDirection
	{
		/// <summary>
		/// Ascending order.
		/// </summary>
		Ascending = 0,

		/// <summary>
		/// Descending order.
		/// </summary>
		Descending = 1,
	}
}
