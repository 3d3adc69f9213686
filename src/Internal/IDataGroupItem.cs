using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines a common interface for a data group item.
	/// </summary>
	public interface IDataGroupItem
	{
		/// <summary>
		/// Gets or sets the parent of items within data group.
		/// </summary>
		/// <remarks>
		/// This property is meaningful for derived data containers but is irrelevant for client applications.
		/// </remarks>
		IDataGroup Parent
		{
			// Settable so that containers can re-parent items when regrouping.
			get;
			set;
		}
	}
}
