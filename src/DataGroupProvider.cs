/*
 * Adapts a data group to the random-access provider interfaces by forwarding every member to the
 * stored group: item properties, enumeration, indexing and count.
 */
using System.Collections;

using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Exposes the items of a data group, read through the group's properties.
	/// </summary>
	public sealed class DataGroupProvider : IRandomAccessDataProvider
	{
		private IDataGroup group;

		public DataGroupProvider(IDataGroup group)
		{
			this.group = group;
		}

		ItemProperties IDataProvider.GetItemProperties()
		{
			// A new ItemProperties is built on every call, wrapping the group's current
			// properties.
			return new ItemProperties(group.Properties);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)group).GetEnumerator();
		}

		object IIndexableEnumerable.this[int index]
		{
			get { return group[index]; }
		}

		int IIndexableEnumerable.Count
		{
			get { return group.Count; }
		}
	}
}
