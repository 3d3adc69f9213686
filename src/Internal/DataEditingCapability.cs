namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// An enum representing the editing capabilities of the data source / data provider.
	/// This enum is used by <see cref="IUpdateableDataProvider"/> to enable the binder
	/// to tell the consumer how many rows are inserted / updated / deleted at one 
	/// call.
	/// For example, if MultiRow insert is specified the consumer can optionally call 
	/// xxx.Insert(EditingDetailsCollection[])
	/// If SingleRow insert is specified, the consumer should call xxx.Insert(EditingDetailsCollection).
	/// </summary>
	public enum DataEditingCapability
	{
		/// <summary>
		/// This data source does not support inserting custom objects from the UI.
		/// </summary>
		None,
		/// <summary>
		/// This data source requires inserts to be done one row at a time.
		/// </summary>
		SingleRow,
		/// <summary>
		/// This data source supports inserting array of rows to be inserted.
		/// </summary>
		MultiRow
	}
}
