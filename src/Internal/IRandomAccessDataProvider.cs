using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines a data provider whose items can also be read by their index.
	/// </summary>
	public interface IRandomAccessDataProvider : IDataProvider, IIndexableEnumerable
	{
	}
}
