namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Constants defining special view names.
	/// </summary>
	public static class BindingViews
	{
		/// <summary>
		/// The data view from which all current view of list items and sublists are obtained. Meant for binding to grids, lists, and other multi-row controls.
		/// </summary>
		public const string All = "All";

		/// <summary>
		/// The data view from which the view of the current list item is obtained. Meant for binding to controls which show the active record on the plot.
		/// </summary>
		public const string SelectedItem = "Current";

		/// <summary>
		/// The data view from which overall view of the current list item and its sublist are obtained. Meant for binding to bubble charts.
		/// </summary>
		public const string SelectedItemDetail = "CurrentDetail";
		
		/// <summary>
		/// The data view from which the view of the current list item is obtained. Meant for initiating dynamic tool tips.  The activating element creates a reference to a field in the data view.  Invoking the method for updating the tool tip causes the object to update the identification of which sublist is obtained from the ToolTipSelectedItem data view and the method for updating the tool tip is invoked on the tool tip.
		/// </summary>
		public const string ToolTipSelectedItem = "ToolTipCurrent";

		/// <summary>
		/// The data view from which the view of the current list item sublist is obtained. Meant for initializing data view on which dynamic tool tips reside.
		/// </summary>
		public const string ToolTipSelectedItemDetail = "ToolTipCurrentDetail";
	}
}
