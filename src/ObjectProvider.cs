using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Exposes a list or a sequence of objects; the public properties of the items are the columns.
	/// </summary>
	public class ObjectProvider : IRandomAccessDataProvider, IObservableDataProvider
	{
		private IEnumerable source;
		// The items of a source that is not a list, taken when it is enumerated or first indexed.
		private IList items;

		public ObjectProvider(IEnumerable source)
		{
			this.source = source;

			IBindingList bindingList = source as IBindingList;
			if (bindingList != null)
				bindingList.ListChanged += OnListChanged;
		}

		public event ListChangedEventHandler DataChanged;

		private void OnListChanged(object sender, ListChangedEventArgs e)
		{
			items = null;
			if (DataChanged != null)
				DataChanged(this, e);
		}

		private IList Items
		{
			get
			{
				if (items == null)
				{
					items = source as IList;
					if (items == null)
					{
						items = new ArrayList();
						foreach (object item in source)
							items.Add(item);
					}
				}
				return items;
			}
		}

		ItemProperties IDataProvider.GetItemProperties()
		{
			// Properties come from an ITypedList, the item type of the list or the first item.
			return new ItemProperties(ListBindingHelper.GetListItemProperties(source));
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			// A sequence is read again on every enumeration, so its items reflect the current source.
			items = null;
			return Items.GetEnumerator();
		}

		object IIndexableEnumerable.this[int index]
		{
			get { return Items[index]; }
		}

		int IIndexableEnumerable.Count
		{
			get { return Items.Count; }
		}
	}
}
