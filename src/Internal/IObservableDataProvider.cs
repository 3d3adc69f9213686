using System.ComponentModel;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the basic contract of a provider for any SysaVo control. Observable data provider defines events call every changes to data source. 
	/// </summary>
	public interface IObservableDataProvider : IDataProvider
	{	
		/// <summary>
		/// Occurs when data source changes.
		/// </summary>
		event ListChangedEventHandler DataChanged;
	}
}
