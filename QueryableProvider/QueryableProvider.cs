using System.Collections;
using System.ComponentModel;
using System.Linq;

using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Exposes the items of an <see cref="IQueryable"/>; the public properties of its element type are the columns.
	/// </summary>
	public class QueryableProvider : ObjectProvider, IDataProvider
	{
		private IQueryable source;

		public QueryableProvider(object source)
			: base((IEnumerable)source)
		{
			this.source = (IQueryable)source;
		}

		ItemProperties IDataProvider.GetItemProperties()
		{
			return new ItemProperties(TypeDescriptor.GetProperties(source.ElementType));
		}
	}
}
