using System.ComponentModel;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// The data fields of a container (a consumer) or of a transformer's grouping, pivoting or
	/// sorting; raises <see cref="MonitoredCollection{T}.CollectionChanged"/> on each change.
	/// </summary>
	public partial class DataFieldCollection : MonitoredCollection<DataField>, IIndexableEnumerable<DataField>
	{
		private IDataFieldContainer container;

		public DataFieldCollection()
		{
		}

		public DataFieldCollection(IDataFieldContainer container)
		{
			this.container = container;
		}

		/// <summary>
		/// The container owning the fields. A collection without one (such as a transformer's
		/// grouping) only refers to fields and leaves their container as it is.
		/// </summary>
		[Browsable(false)]
		public IDataFieldContainer Container
		{
			get { return container; }
			set
			{
				container = value;
				if (container != null)
					foreach (DataField item in this)
						item.Container = container;
			}
		}

		/// <summary>
		/// The field with the ID, or null when there is none.
		/// </summary>
		public DataField this[string id]
		{
			get { return Find(id); }
		}

		/// <summary>
		/// The field with the ID, or null when there is none.
		/// </summary>
		public DataField Find(string id)
		{
			foreach (DataField field in this)
			{
				if (field != null && field.ID == id)
					return field;
			}
			return null;
		}

		protected override void InsertItem(int index, DataField item)
		{
			if (container != null && item != null)
				item.Container = container;
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, DataField item)
		{
			Release(this[index]);
			if (container != null && item != null)
				item.Container = container;
			base.SetItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			Release(this[index]);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (DataField field in this)
				Release(field);
			base.ClearItems();
		}

		private void Release(DataField field)
		{
			if (container != null && field != null && field.Container == container)
				field.Container = null;
		}
	}
}
