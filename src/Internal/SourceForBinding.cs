namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the data views a control can be bound to.
	/// </summary>
	public enum SourceForBinding
	{
		/// <summary>
		/// All list items.
		/// </summary>
		All = 0,

		/// <summary>
		/// The current list item.
		/// </summary>
		Current = 1,

		/// <summary>
		/// The current list item and its sublist.
		/// </summary>
		CurrentDetail = 2,

		/// <summary>
		/// The list item of the tool tip.
		/// </summary>
		ToolTipCurrent = 3,

		/// <summary>
		/// The list item of the tool tip and its sublist.
		/// </summary>
		ToolTipCurrentDetail = 4,
	}
}
