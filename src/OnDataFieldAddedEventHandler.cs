namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Provides a delegate user code passes which enable user code to turn data fields on / off, to display them as lookups, etc.
	/// </summary>
	public delegate void OnDataFieldAddedEventHandler(DataField dataField);
}
