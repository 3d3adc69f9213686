using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Exposes the list of an <see cref="IListSource"/>, such as a DataTable or a DataSet with a data member.
	/// </summary>
	public class ListSourceProvider : ObjectProvider
	{
		public ListSourceProvider(IListSource listSource, string dataMember)
			: base((IEnumerable)ListBindingHelper.GetList(listSource, dataMember))
		{
		}
	}
}
