using SysaVo.WinForms.Data.Expressions.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines an objects to which a set of fields is assigned - mainly PropertyDescriptors-derived for data binding purposes. 
	/// </summary>
	public interface IAssignDataProvider
	{
		/// <summary>
		/// Sets DataProvider to the object.
		/// </summary>
		IDataProvider DataProvider
		{
			// Write-only. Implementers receive the provider but expose no way to read it back.
			set;
		}
	}
}
