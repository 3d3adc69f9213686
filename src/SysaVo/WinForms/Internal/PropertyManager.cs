using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// An object whose property managers, and those of the objects it holds, can be saved and restored.
	/// </summary>
	public interface IPropertyManagerContainer
	{
		void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty);
		void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations);
		void ResetDirty();
		void MakeSetDirty();
	}

	/// <summary>
	/// Keeps a "set" and a "dirty" flag for each of a fixed list of named properties.
	/// A property is serialized when it is set, or when it is one of the slots given to the
	/// constructor, which are always serialized.
	/// </summary>
	public sealed class PropertyManager
	{
		private const string HeaderName = "PropertyManager";

		private readonly string[] names;
		private readonly bool[] always;
		private readonly bool[] set;
		private readonly bool[] dirty;
		// Names read by Load; null when no header was read, then every slot is read.
		private List<string> loadedNames;

		public PropertyManager(string[] names, params int[] alwaysSerialized)
		{
			this.names = names;
			always = new bool[names.Length];
			set = new bool[names.Length];
			dirty = new bool[names.Length];
			foreach (int slot in alwaysSerialized)
				always[slot] = true;
		}

		public T Set<T>(T value, int slot)
		{
			Set(slot);
			return value;
		}

		public void Set(int slot)
		{
			set[slot] = true;
			dirty[slot] = true;
		}

		public T Reset<T>(int slot, T defaultValue)
		{
			set[slot] = false;
			dirty[slot] = true;
			return defaultValue;
		}

		public bool IsSet(int slot)
		{
			return set[slot];
		}

		public bool IsAnySet
		{
			get { return Array.IndexOf(set, true) >= 0; }
		}

		public bool IsAnyDirty
		{
			get { return Array.IndexOf(dirty, true) >= 0; }
		}

		public void ResetDirty()
		{
			Array.Clear(dirty, 0, dirty.Length);
		}

		public void MakeSetDirty()
		{
			for (int i = 0; i < set.Length; i++)
				dirty[i] |= set[i];
		}

		/// <summary>
		/// Whether the property in the slot is to be written.
		/// </summary>
		public bool ShouldSerialize(IPersistWriter writer, int slot)
		{
			return always[slot] || set[slot];
		}

		/// <summary>
		/// Whether the property in the slot is to be read: it was written by the matching Save.
		/// </summary>
		public bool ShouldSerialize(IPersistReader reader, int slot)
		{
			return always[slot] || loadedNames == null || loadedNames.Contains(names[slot]);
		}

		/// <summary>
		/// Writes the names of the set properties.
		/// </summary>
		public void Save(IPersistWriter writer)
		{
			List<string> setNames = new List<string>();
			for (int i = 0; i < names.Length; i++)
			{
				if (set[i])
					setNames.Add(names[i]);
			}
			writer.Write(HeaderName, string.Join(",", setNames.ToArray()));
		}

		/// <summary>
		/// Reads the names written by <see cref="Save"/>.
		/// </summary>
		public void Load(IPersistReader reader)
		{
			string header = null;
			loadedNames = reader.Read(HeaderName, ref header) ? new List<string>(header.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) : null;
		}

		/// <summary>
		/// Writes the flags, tagged with the level and index of the owner.
		/// </summary>
		public void SaveState(BinaryWriter writer, int level, int index)
		{
			writer.Write(level);
			writer.Write(index);
			writer.Write(set.Length);
			for (int i = 0; i < set.Length; i++)
			{
				writer.Write(set[i]);
				writer.Write(dirty[i]);
			}
		}

		/// <summary>
		/// Reads the flags written by <see cref="SaveState"/>.
		/// </summary>
		public void RestoreFromState(BinaryReader reader, int level, int index)
		{
			reader.ReadInt32();
			reader.ReadInt32();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				set[i] = reader.ReadBoolean();
				dirty[i] = reader.ReadBoolean();
			}
		}

		/// <summary>
		/// The property manager containers held in the properties of an owner.
		/// </summary>
		public sealed class ContainerCollection : IEnumerable
		{
			private readonly List<IPropertyManagerContainer> containers;
			private readonly List<int> slots;

			public ContainerCollection(int capacity)
			{
				containers = new List<IPropertyManagerContainer>(capacity);
				slots = new List<int>(capacity);
			}

			/// <summary>
			/// Adds the container held in the owner's slot; null is allowed and skipped.
			/// </summary>
			public void Add(IPropertyManagerContainer container, int ownerSlot)
			{
				containers.Add(container);
				slots.Add(ownerSlot);
			}

			public IEnumerator GetEnumerator()
			{
				return containers.GetEnumerator();
			}

			private IEnumerable<int> Order(bool reverseOperations)
			{
				for (int i = 0; i < containers.Count; i++)
					yield return reverseOperations ? containers.Count - 1 - i : i;
			}

			/// <summary>
			/// Saves the state of the containers one level below the owner and folds their flags,
			/// and the owner's, into the results.
			/// </summary>
			public void ResolveNestedProperties(ref PropertyManager owner, BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, ref bool isAnyPropertySet, ref bool isAnyPropertyDirty)
			{
				foreach (int i in Order(reverseOperations))
				{
					if (containers[i] == null)
						continue;
					bool childSet, childDirty;
					containers[i].ResolveNestedProperties(savedPropertyManagers, level, index + i, reverseOperations, out childSet, out childDirty);
					isAnyPropertySet |= childSet;
					isAnyPropertyDirty |= childDirty;
				}
				isAnyPropertySet |= owner.IsAnySet;
				isAnyPropertyDirty |= owner.IsAnyDirty;
			}

			public void RestorePropertyManagers(ref PropertyManager owner, BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				foreach (int i in Order(reverseOperations))
				{
					if (containers[i] != null)
						containers[i].RestorePropertyManagers(savedPropertyManagers, level, index + i, reverseOperations);
				}
			}

			public void ResetDirty(ref PropertyManager owner)
			{
				owner.ResetDirty();
				foreach (IPropertyManagerContainer container in containers)
				{
					if (container != null)
						container.ResetDirty();
				}
			}

			public void MakeSetDirty(ref PropertyManager owner)
			{
				owner.MakeSetDirty();
				foreach (IPropertyManagerContainer container in containers)
				{
					if (container != null)
						container.MakeSetDirty();
				}
			}
		}
	}
}
