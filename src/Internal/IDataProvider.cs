using System.Collections;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the basic contract of a provider for any SysaVo control.
	/// </summary>
	/// <remarks>
	/// This interfaces typically used for end-user extensibility of the controls. Most uses of the SysaVo components for .NET never have a need to work with those interfaces.
	/// </remarks>
	public interface IDataProvider : IEnumerable
	{
		/// <summary>
		/// Gets a collection of properties identifying fields of a data source to which a control is bound to.
		/// </summary>
		/// <returns>
		/// A collection of properties (expressed in the form of <c>PropertyDescriptor</c>-derived objects) defining the fields of a data source to which a control is bound to.
		/// </returns>
		/// <remarks>
		/// As it appears in the name of the class, <c>DataFieldCollection</c>-derived objects are the class which serves the base for the properties returned by this method.
		/// </remarks>
		ItemProperties GetItemProperties();
	}
}
