namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the basic contract of a provider for any SysaVo control that extends data views.
	/// </summary>
	/// <remarks>
	/// In addition to <see cref="IDataProvider" /> interface, this interface expands the functionality of a provider for a SysaVo control by
	/// allowing the control to retrieve a collection of data field descriptors for a data source.
	/// </remarks>
	public interface IMultiViewDataProvider : IDataProvider
	{
		/// <summary>
		/// Gets a collection of properties identifying fields of a data source to which a control is bound to with respect to the current data view.
		/// </summary>
		/// <param name="sourceForBinding">
		/// A data view for which the call was made and for which the properties are returned.
		/// </param>
		/// <returns>
		/// A collection of properties (expressed in the form of <c>PropertyDescriptor</c>-derived objects) defining the fields of a data source to which a control is bound to.
		/// </returns>
		/// <remarks>
		/// As it appears in the name of the class, <c>DataFieldCollection</c>-derived objects are the class which serves the base for the properties returned by this method.
		/// A console user is not allowed to alter the behavior of this method unless it is used for extending the library.
		/// </remarks>
		ItemProperties GetItemProperties(SourceForBinding sourceForBinding);
	}
}
