/*
 * Inserting a membership whose runtime type matches an existing entry replaces that entry in
 * place; otherwise the item is inserted at the requested index.
 */
using System.Collections.Generic;

namespace SysaVo.WinForms.Data
{
	class GroupMembershipCollection : SysaVo.WinForms.Internal.TraceableCollection<DataField.IGroupMembership>
	{
		public GroupMembershipCollection(IEnumerable<DataField.IGroupMembership> items) : this()
		{
			foreach (DataField.IGroupMembership e in items)
			{
				Add(e);
			}
		}

		public GroupMembershipCollection() : base()
		{
		}

		protected override void InsertOrReplace(int index, DataField.IGroupMembership item)
		{
			int existingIndex = FindIndex(item);

			if (existingIndex >= 0)
			{
				SetItem(existingIndex, item);
			}
			else
			{
				base.InsertItem(index, item);
			}
		}

		private int FindIndex(DataField.IGroupMembership info)
		{
			DataField.IGroupMembership found = null;
			int result = 0;

			foreach (DataField.IGroupMembership item in Items)
			{
				// Matching is by exact runtime type, not equality, so a subclass and its base type
				// count as distinct entries.
				if (item.GetType() == info.GetType())
				{
					found = item;
					break;
				}

				result++;
			}

			if (found != null)
			{
				return result;
			}

			return -1;
		}
	}
}
