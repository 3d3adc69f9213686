using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed partial class AnalysisDataTransformer
	{
		#region Nested Types

		/// <summary>
		/// The tree of groups built while walking the sorted items: the root at depth 0, one level of
		/// group nodes per visible field below it, and the items at the bottom. When the provider did
		/// the grouping, its group rows are the deepest groups, so the in-memory tree has one node
		/// level less.
		/// </summary>
		private sealed class GroupTree
		{
			private int levelCount;
			private bool providerGrouped;
			private GroupNode root;
			private GroupNode[] open;
			private IIndexableEnumerable records;

			public GroupTree(int levelCount, PropertyDescriptorCollection properties, bool providerGrouped)
			{
				this.levelCount = levelCount;
				this.providerGrouped = providerGrouped;
				root = new GroupNode(properties, null, new List<IDataGroupItem>(), null);
				open = new GroupNode[GetLevelCount() - 2];
			}

			/// <summary>
			/// The number of tree levels: the root, the group node levels and the items.
			/// </summary>
			public int GetLevelCount()
			{
				return providerGrouped ? levelCount + 1 : levelCount + 2;
			}

			public GroupNode GetRoot()
			{
				return root;
			}

			/// <summary>
			/// Opens new nodes for the last <paramref name="count"/> node levels, each under the node
			/// just opened above it, and returns the deepest one.
			/// </summary>
			public GroupNode OpenNodes(int count, PropertyDescriptorCollection properties, DataField.GroupDefinition[] definitions, IIndexableEnumerable<DataField> fields)
			{
				int first = open.Length - count;
				GroupNode parent = first == 0 ? root : open[first - 1];
				for (int i = first; i < open.Length; i++)
				{
					GroupNode node = new GroupNode(properties, definitions[i], new List<IDataGroupItem>(), fields[i]);
					parent.AddGroup(node);
					open[i] = node;
					parent = node;
				}
				return parent;
			}

			/// <summary>
			/// The deepest groups, read afresh on each access, so groups moved or added meanwhile
			/// are seen.
			/// </summary>
			public IIndexableEnumerable GetDeepestGroups()
			{
				return new LevelView(this, levelCount);
			}

			/// <summary>
			/// The level the threshold group's ranges start from: every ancestor up to the root.
			/// </summary>
			public int GetThresholdStartLevel()
			{
				return -1;
			}

			/// <summary>
			/// Puts the pivot records in place of the groups of the given level.
			/// </summary>
			public void SetRecords(int level, IDataGroup[] records)
			{
				this.records = IndexableEnumerable<IDataGroup>.FromArray(records);
			}

			/// <summary>
			/// The groups at the given depth below the root (the root is depth 0), in tree order.
			/// </summary>
			public IIndexableEnumerable DeepLeaves(int level)
			{
				List<object> result = new List<object>();
				Collect(root, level, result);
				return IndexableEnumerable<object>.FromList(result);
			}

			/// <summary>
			/// The rows of the result: the pivot records, or the deepest groups.
			/// </summary>
			public IIndexableEnumerable GetRecords()
			{
				if (records != null)
					return records;
				return DeepLeaves(levelCount);
			}

			private static void Collect(IDataGroupItem item, int depth, List<object> result)
			{
				if (depth == 0)
				{
					result.Add(item);
					return;
				}
				GroupNode node = item as GroupNode;
				if (node != null)
				{
					foreach (IDataGroupItem child in node)
						Collect(child, depth - 1, result);
				}
			}

			private sealed class LevelView : IIndexableEnumerable
			{
				private GroupTree tree;
				private int level;

				public LevelView(GroupTree tree, int level)
				{
					this.tree = tree;
					this.level = level;
				}

				public int Count
				{
					get { return tree.DeepLeaves(level).Count; }
				}

				public object this[int index]
				{
					get { return tree.DeepLeaves(level)[index]; }
				}

				public IEnumerator GetEnumerator()
				{
					return tree.DeepLeaves(level).GetEnumerator();
				}
			}
		}

		/// <summary>
		/// A group of the tree: its items are rows or child groups, and it holds one aggregate per
		/// field, by the field's position.
		/// </summary>
		private sealed class GroupNode : IColumnarDataGroup
		{
			private PropertyDescriptorCollection properties;
			private DataField.GroupDefinition definition;
			private List<IDataGroupItem> items;
			private DataField field;
			private IDataGroup parent;
			private string title;
			private bool containsGroups;
			private object[] data;

			public GroupNode(PropertyDescriptorCollection properties, DataField.GroupDefinition definition, List<IDataGroupItem> items, DataField field)
			{
				this.properties = properties;
				this.definition = definition;
				this.items = items;
				this.field = field;
			}

			/// <summary>
			/// Adds an item.
			/// </summary>
			public void AddItem(IDataGroupItem item)
			{
				items.Add(item);
				item.Parent = this;
			}

			/// <summary>
			/// Adds a child group.
			/// </summary>
			public void AddGroup(IDataGroup group)
			{
				containsGroups = true;
				AddItem(group);
			}

			/// <summary>
			/// Detaches the group from its parent.
			/// </summary>
			public static void Detach(IDataGroup group)
			{
				GroupNode parent = ((IDataGroupItem)group).Parent as GroupNode;
				if (parent != null)
					parent.items.Remove(group);
				((IDataGroupItem)group).Parent = null;
			}

			/// <summary>
			/// Sets the title, which then replaces the group definition's one.
			/// </summary>
			public void SetTitle(string title)
			{
				this.title = title;
			}

			/// <summary>
			/// The depth below the root (the root is depth 0).
			/// </summary>
			public int GetDepth()
			{
				int depth = 0;
				for (IDataGroup p = parent; p != null; p = ((IDataGroupItem)p).Parent)
					depth++;
				return depth;
			}

			/// <summary>
			/// Stores the aggregate of the field at the given position.
			/// </summary>
			public void SetData(int column, object aggregate)
			{
				if (data == null || data.Length <= column)
					Array.Resize(ref data, column + 1);
				data[column] = aggregate;
			}

			public object GetData(int columnIndex)
			{
				return data != null && columnIndex < data.Length ? data[columnIndex] : null;
			}

			public bool IsPivoted
			{
				get { return false; }
			}

			public int PivotCount
			{
				get { return 0; }
			}

			public bool ContainsGroups
			{
				get { return containsGroups; }
			}

			public string Title
			{
				get
				{
					if (title != null || definition == null)
						return title;
					return definition.Title;
				}
			}

			public string GetDisplayValue(DataField field)
			{
				if (field == this.field)
					return Title;
				return field.FormatValue(field.GetValue(this));
			}

			public PropertyDescriptorCollection Properties
			{
				get { return properties; }
			}

			public IDataGroup Parent
			{
				get { return parent; }
				set { parent = value; }
			}

			public int Count
			{
				get { return items.Count; }
			}

			public IDataGroupItem this[int index]
			{
				get { return items[index]; }
			}

			public IEnumerator<IDataGroupItem> GetEnumerator()
			{
				return items.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return items.GetEnumerator();
			}
		}

		/// <summary>
		/// One row of pivoted results: the deepest pivot groups under one group, by pivot slot.
		/// </summary>
		private sealed class GroupRecord : IColumnarDataGroup
		{
			private IDataGroup group;
			private List<IDataGroupItem> items;
			private int[] slotToItem;
			private ICollection pivotKeys;
			private string title;
			private IDataGroup parent;

			/// <summary>
			/// pivotKeys holds the keys of every pivot column, also those this record has none of.
			/// </summary>
			public GroupRecord(IDataGroup group, List<IDataGroupItem> items, int[] slotToItem, ICollection pivotKeys, string title)
			{
				this.group = group;
				this.items = items;
				this.slotToItem = slotToItem;
				this.pivotKeys = pivotKeys;
				this.title = title;
				parent = ((IDataGroupItem)group).Parent;
			}

			/// <summary>
			/// The group the record stands for.
			/// </summary>
			public IDataGroup Group
			{
				get { return group; }
			}

			/// <summary>
			/// The group of the given pivot slot, or null when this record has none there.
			/// </summary>
			public object GetData(int columnIndex)
			{
				if (columnIndex >= slotToItem.Length || slotToItem[columnIndex] == -1)
					return null;
				return items[slotToItem[columnIndex]];
			}

			public bool IsPivoted
			{
				get { return true; }
			}

			public int PivotCount
			{
				get { return pivotKeys.Count; }
			}

			public bool ContainsGroups
			{
				get { return true; }
			}

			public string Title
			{
				get { return title; }
			}

			public string GetDisplayValue(DataField field)
			{
				return field.FormatValue(field.GetValue(this));
			}

			public PropertyDescriptorCollection Properties
			{
				get { return group.Properties; }
			}

			public IDataGroup Parent
			{
				get { return parent; }
				set { parent = value; }
			}

			public int Count
			{
				get { return items.Count; }
			}

			public IDataGroupItem this[int index]
			{
				get { return items[index]; }
			}

			public IEnumerator<IDataGroupItem> GetEnumerator()
			{
				return items.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return items.GetEnumerator();
			}
		}

		/// <summary>
		/// Lets a row of the source take its place in a group.
		/// </summary>
		private sealed class GroupItemAdapter : IDataGroupItem
		{
			private object item;
			private IDataGroup parent;

			public GroupItemAdapter(DataFieldCollection fields, object item)
			{
				this.item = item;
			}

			/// <summary>
			/// The row of the source.
			/// </summary>
			public object Item
			{
				get { return item; }
			}

			public IDataGroup Parent
			{
				get { return parent; }
				set { parent = value; }
			}
		}

		/// <summary>
		/// A field's descriptor at a group level: reads the aggregate at the field's position from a
		/// group node, and the value of the row otherwise.
		/// </summary>
		internal sealed class IndexedPropertyDescriptor : TypedPropertyDescriptor, IDescriptorProvider
		{
			private PropertyDescriptor descriptor;
			private int columnIndex;

			public IndexedPropertyDescriptor(PropertyDescriptor descriptor, int columnIndex)
				: base(descriptor.Name, descriptor.PropertyType)
			{
				this.descriptor = descriptor;
				this.columnIndex = columnIndex;
			}

			public override object GetValue(object component)
			{
				GroupNode node = component as GroupNode;
				if (node != null)
					return node.GetData(columnIndex);
				GroupItemAdapter adapter = component as GroupItemAdapter;
				if (adapter != null)
					component = adapter.Item;
				return descriptor.GetValue(component);
			}

			public PropertyDescriptor Descriptor
			{
				get { return descriptor; }
			}
		}

		/// <summary>
		/// Reads a pivot record: a grouping or pivoting field's value from the record's group, or a
		/// field's value in one pivot slot.
		/// </summary>
		private sealed class GroupedPropertyDescriptor : TypedPropertyDescriptor, IDescriptorProvider
		{
			private PropertyDescriptor descriptor;
			private int slot;

			public GroupedPropertyDescriptor(PropertyDescriptor descriptor)
				: this(descriptor, descriptor.Name, -1)
			{
			}

			public GroupedPropertyDescriptor(PropertyDescriptor descriptor, string name, int slot)
				: base(name, descriptor.PropertyType)
			{
				this.descriptor = descriptor;
				this.slot = slot;
			}

			public override object GetValue(object component)
			{
				GroupRecord record = component as GroupRecord;
				if (record != null)
				{
					if (slot < 0)
						component = record.Group;
					else
						component = record.GetData(slot);
					if (component == null)
						return null;
				}
				return descriptor.GetValue(component);
			}

			public PropertyDescriptor Descriptor
			{
				get { return descriptor; }
			}
		}

		private partial class GroupKey<T>
		{
			public static bool AreEqual(GroupKey<T> left, GroupKey<T> right)
			{
				if (ReferenceEquals(left, right))
					return true;
				if (left == null || right == null || left.items.Length != right.items.Length)
					return false;
				for (int i = 0; i < left.items.Length; i++)
				{
					if (!EqualityComparer<T>.Default.Equals(left.items[i], right.items[i]))
						return false;
				}
				return true;
			}

			public override int GetHashCode()
			{
				int hash = 17;
				foreach (T item in items)
					hash = hash * 31 + EqualityComparer<T>.Default.GetHashCode(item);
				return hash;
			}

			/// <summary>
			/// The key's parts joined with the separator, e.g. "East-2024".
			/// </summary>
			public override string ToString()
			{
				return string.Join(separator, items);
			}
		}

		#endregion
	}
}
