/*
 * Gives read-only positional views over arrays and lists, and three collection types that pass the
 * saving and restoring of property managers on to their items. The shared NestedItems helper walks
 * a sequence and calls every item that implements IPropertyManagerContainer. It skips other items
 * but still counts them. MonitoredCollection raises CollectionChanged after each change to its
 * contents. TraceableCollection sends every insertion through an overridable InsertOrReplace.
 * OrderedDictionary keeps values in insertion order in a list, beside a dictionary that finds them
 * by a key taken from each value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// A sequence that can also be read by position.
	/// </summary>
	public interface IIndexableEnumerable : IEnumerable
	{
		int Count { get; }
		object this[int index] { get; }
	}

	/// <summary>
	/// A typed sequence that can also be read by position.
	/// </summary>
	public interface IIndexableEnumerable<T> : IEnumerable<T>
	{
		int Count { get; }
		T this[int index] { get; }
	}

	/// <summary>
	/// Read-only positional view of an array or list.
	/// </summary>
	public sealed class IndexableEnumerable<T> : IIndexableEnumerable<T>, IIndexableEnumerable
	{
		/// <summary>
		/// Used whenever the source also implements IList&lt;T&gt;; untyped is consulted only when
		/// it does not, and each read then casts, so an element of another type throws
		/// InvalidCastException.
		/// </summary>
		private readonly IList<T> typed;
		private readonly IList untyped;

		private IndexableEnumerable(IList<T> typed, IList untyped)
		{
			this.typed = typed;
			this.untyped = untyped;
		}

		public static IndexableEnumerable<T> FromArray(T[] array)
		{
			return new IndexableEnumerable<T>(array, null);
		}

		public static IndexableEnumerable<T> FromList(IList<T> list)
		{
			return new IndexableEnumerable<T>(list, null);
		}

		public static IndexableEnumerable<T> FromList(List<T> list)
		{
			return new IndexableEnumerable<T>(list, null);
		}

		public static IndexableEnumerable<T> FromList(IList list)
		{
			// A T[] or List<T> passed as IList still lands in typed through this cast; a null list
			// leaves both fields null, so Count and the indexer then throw NullReferenceException.
			return new IndexableEnumerable<T>(list as IList<T>, list);
		}

		public int Count
		{
			get { return typed != null ? typed.Count : untyped.Count; }
		}

		public T this[int index]
		{
			get { return typed != null ? typed[index] : (T)untyped[index]; }
		}

		object IIndexableEnumerable.this[int index]
		{
			get { return this[index]; }
		}

		/// <summary>
		/// Count and the indexer are read afresh on each step, so the enumeration follows the
		/// underlying list as it stands, not a snapshot taken when enumeration began.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// Saves and restores the property managers of the items of a collection, one level below the collection.
	/// </summary>
	internal static class NestedItems
	{
		/// <summary>
		/// Each container item gets level + 1 and its own position i, counting non-container items
		/// too, so a container after one plain string gets index 1. The out flags start false and
		/// are ORed over all items, so an empty or container-free sequence reports neither set nor
		/// dirty.
		/// </summary>
		public static void Resolve(IEnumerable items, BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			isAnyPropertySet = isAnyPropertyDirty = false;
			int i = 0;
			foreach (object item in items)
			{
				IPropertyManagerContainer container = item as IPropertyManagerContainer;
				if (container != null)
				{
					bool set, dirty;
					container.ResolveNestedProperties(savedPropertyManagers, level + 1, i, reverseOperations, out set, out dirty);
					isAnyPropertySet |= set;
					isAnyPropertyDirty |= dirty;
				}
				i++;
			}
		}

		/// <summary>
		/// Walks the items in the same order, with the same level + 1 and positions, as Resolve, so
		/// each container is handed the reader in the order it was handed the writer.
		/// </summary>
		public static void Restore(IEnumerable items, BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			int i = 0;
			foreach (object item in items)
			{
				IPropertyManagerContainer container = item as IPropertyManagerContainer;
				if (container != null)
					container.RestorePropertyManagers(savedPropertyManagers, level + 1, i, reverseOperations);
				i++;
			}
		}

		/// <summary>
		/// Forwards to every container item; items that are not containers are skipped.
		/// </summary>
		public static void ResetDirty(IEnumerable items)
		{
			foreach (object item in items)
			{
				IPropertyManagerContainer container = item as IPropertyManagerContainer;
				if (container != null)
					container.ResetDirty();
			}
		}

		public static void MakeSetDirty(IEnumerable items)
		{
			foreach (object item in items)
			{
				IPropertyManagerContainer container = item as IPropertyManagerContainer;
				if (container != null)
					container.MakeSetDirty();
			}
		}
	}

	/// <summary>
	/// A collection that raises <see cref="CollectionChanged"/> when items are added, removed, replaced or cleared.
	/// </summary>
	public class MonitoredCollection<T> : Collection<T>, IPropertyManagerContainer, ICollection
	{
		/// <summary>
		/// Raised after the base collection has changed, so handlers already see the new contents
		/// and the affected index.
		/// </summary>
		public event ListChangedEventHandler CollectionChanged;

		/// <summary>
		/// Each item goes through Add and InsertItem, so a range of three items raises three
		/// ItemAdded events, not one.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			foreach (T item in items)
				Add(item);
		}

		protected virtual void OnCollectionChanged(ListChangedEventArgs e)
		{
			ListChangedEventHandler handler = CollectionChanged;
			if (handler != null)
				handler(this, e);
		}

		protected override void InsertItem(int index, T item)
		{
			base.InsertItem(index, item);
			OnCollectionChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
		}

		protected override void RemoveItem(int index)
		{
			base.RemoveItem(index);
			OnCollectionChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
		}

		protected override void SetItem(int index, T item)
		{
			base.SetItem(index, item);
			OnCollectionChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			// Reset carries -1 because clearing affects no single position.
			OnCollectionChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
		}

		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			NestedItems.Resolve(this, savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
		}

		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			NestedItems.Restore(this, savedPropertyManagers, level, index, reverseOperations);
		}

		void IPropertyManagerContainer.ResetDirty()
		{
			NestedItems.ResetDirty(this);
		}

		void IPropertyManagerContainer.MakeSetDirty()
		{
			NestedItems.MakeSetDirty(this);
		}
	}

	/// <summary>
	/// A collection whose insertions, by Add or Insert, all pass through <see cref="InsertOrReplace"/>.
	/// </summary>
	public class TraceableCollection<T> : Collection<T>, IPropertyManagerContainer
	{
		/// <summary>
		/// Set only while InsertItem runs InsertOrReplace, so the nested InsertItem call made from
		/// there inserts instead of recursing back into InsertOrReplace.
		/// </summary>
		private bool inserting;

		public TraceableCollection()
		{
		}

		/// <summary>
		/// Inserts the item; a derived class may replace an existing item instead.
		/// </summary>
		protected virtual void InsertOrReplace(int index, T item)
		{
			// Calls back into InsertItem; when reached from InsertItem the flag is already set, so
			// this lands in base.InsertItem and inserts exactly once.
			InsertItem(index, item);
		}

		protected override void InsertItem(int index, T item)
		{
			// A call made from within InsertOrReplace inserts; any other goes through InsertOrReplace.
			if (inserting)
			{
				base.InsertItem(index, item);
				return;
			}
			// The finally clears the flag even when InsertOrReplace throws, so a failed insert
			// does not leave later Adds bypassing the override.
			inserting = true;
			try
			{
				InsertOrReplace(index, item);
			}
			finally
			{
				inserting = false;
			}
		}

		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			NestedItems.Resolve(this, savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
		}

		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			NestedItems.Restore(this, savedPropertyManagers, level, index, reverseOperations);
		}

		void IPropertyManagerContainer.ResetDirty()
		{
			NestedItems.ResetDirty(this);
		}

		void IPropertyManagerContainer.MakeSetDirty()
		{
			NestedItems.MakeSetDirty(this);
		}
	}

	/// <summary>
	/// Values kept in the order they were added and found by a key taken from each value.
	/// </summary>
	public abstract class OrderedDictionary<TKey, TValue> : IEnumerable<TValue>, ICollection, IPropertyManagerContainer
		where TValue : class
	{
		/// <summary>
		/// Holds the values in insertion order; byKey maps each key to the same instance, so both
		/// always hold one value per key.
		/// </summary>
		private readonly List<TValue> values = new List<TValue>();
		private readonly Dictionary<TKey, TValue> byKey = new Dictionary<TKey, TValue>();

		protected abstract TKey GetKeyFromValue(TValue value);

		/// <summary>
		/// The value with the key, or null when there is none.
		/// </summary>
		public TValue this[TKey key]
		{
			get
			{
				TValue value;
				// A null key returns null without reaching the dictionary, which would throw
				// ArgumentNullException for it.
				return key != null && byKey.TryGetValue(key, out value) ? value : null;
			}
		}

		/// <summary>
		/// Adds the value, replacing one with the same key.
		/// </summary>
		public void Add(TValue value)
		{
			// A value whose key comes back null makes the TryGetValue below throw
			// ArgumentNullException.
			TKey key = GetKeyFromValue(value);
			TValue old;
			// A replaced value keeps its old position: with [A(k1), B(k2)], adding B2 with key k2
			// gives [A, B2]. IndexOf finds the old instance by a linear search.
			if (byKey.TryGetValue(key, out old))
				values[values.IndexOf(old)] = value;
			else
				values.Add(value);
			byKey[key] = value;
		}

		public int Count
		{
			get { return values.Count; }
		}

		public IEnumerator<TValue> GetEnumerator()
		{
			return values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return values.GetEnumerator();
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)values).CopyTo(array, index);
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		object ICollection.SyncRoot
		{
			get { return ((ICollection)values).SyncRoot; }
		}

		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			// Works on the list, so nested items are visited and numbered in insertion order.
			NestedItems.Resolve(values, savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
		}

		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
		{
			NestedItems.Restore(values, savedPropertyManagers, level, index, reverseOperations);
		}

		void IPropertyManagerContainer.ResetDirty()
		{
			NestedItems.ResetDirty(values);
		}

		void IPropertyManagerContainer.MakeSetDirty()
		{
			NestedItems.MakeSetDirty(values);
		}
	}
}
