namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// An interface defining requirement for a container of <see cref="DataField"/> objects.
	/// </summary>
	public interface IDataFieldContainer
	{
		/// <summary>
		/// Gets a set of data fields (a table/query column descriptor) the data field container consists of.
		/// </summary>
		DataFieldCollection DataFields
		{
			// The column descriptors this container owns. Fields report this container through
			// Container.
			get;
		}
		
		/// <summary>
		/// Invalidates cached data.
		/// </summary>
		void InvalidateData(System.ComponentModel.ListChangedEventArgs e);
	}
}
