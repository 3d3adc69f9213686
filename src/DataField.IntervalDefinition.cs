/*
 * Holds one interval of a grouping: a size of type T and an optional title template, and reports
 * each change to the grouping it is attached to. Both setters pass their values through a
 * PropertyManager, which keeps the set and dirty state of its two slots. Text persistence goes
 * through IPersistable Save and Load, and binary state capture and restore go through
 * IPropertyManagerContainer; both use the same manager.
 */
using System.IO;

using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public partial class DataField
	{
		public partial class IntervalDefinition<T>: SysaVo.WinForms.Internal.IPropertyManagerContainer, SysaVo.WinForms.Internal.IPersistable
		{
			private static readonly string[] PersistedPropertyNames;
			private string title;
			private T size;
			private DataField.GroupMembershipBase groupMembership;
			// Slot 0 (Size) is always written; slot 1 (Title) only once set.
			private PropertyManager propertyManager = new PropertyManager(PersistedPropertyNames, 0);

			static IntervalDefinition()
			{
				// The position in this array is the slot index used throughout: 0 is Size and 1 is
				// Title. The static constructor runs before the instance field initializer that
				// passes this array to the PropertyManager.
				PersistedPropertyNames = new string[] { "Size", "Title" };
			}

			public IntervalDefinition()
			{
			}

			/// <summary>
			/// The size of the interval. A change is reported to the grouping the interval belongs to.
			/// </summary>
			public T Size
			{
				get { return size; }
				set
				{
					size = propertyManager.Set(value, 0);
					// groupMembership is null while the interval belongs to no grouping, so no
					// notification is sent in that case.
					if (groupMembership != null)
						groupMembership.NotifyChanged();
				}
			}

			/// <summary>
			/// The title template of the interval's group; null leaves the grouping's title.
			/// </summary>
			public string Title
			{
				get { return title; }
				set
				{
					title = propertyManager.Set(value, 1);
					if (groupMembership != null)
						groupMembership.NotifyChanged();
				}
			}

			internal DataField.GroupMembershipBase GroupMembership
			{
				get { return groupMembership; }
				set { groupMembership = value; }
			}

			private void Deserialize(IPersistReader reader)
			{
				propertyManager.Load(reader);
				// Without the ApplyProperties flag, a load replaces the current state instead of
				// layering onto it, so a value missing from the stream falls back to its default.
				// For example, a missing Title becomes null, while with the flag set the current
				// title stays.
				bool resetUnread = (reader.Style & PersistStyle.ApplyProperties) == PersistStyle.None;
				bool read = false;
				if (propertyManager.ShouldSerialize(reader, 0))
				{
					// The parsed value is applied only when read reports success, so otherwise
					// size keeps its current value.
					object value = reader.ReadGeneric(nameof(Size), typeof(T), size, out read);
					if (read)
						size = (T)value;
				}
				if (resetUnread && !read)
					size = default(T);
				// Cleared so the Title decision below does not inherit the result for Size.
				read = false;
				if (propertyManager.ShouldSerialize(reader, 1))
				{
					string value = null;
					read = reader.Read(nameof(Title), ref value);
					if (read)
						title = propertyManager.Set(value, 1);
				}
				if (resetUnread && !read)
					title = propertyManager.Reset<string>(1, null);
			}

			private PropertyManager.ContainerCollection GetContainers()
			{
				return null;
			}

			#region IPropertyManagerContainer Members

			void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int classId, int objectId, bool reportDefaults, out bool anySet, out bool anyDirty)
			{
				WriteState(writer, classId, objectId, reportDefaults, out anySet, out anyDirty);
			}

			void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int classId, int objectId, bool restoreDefaults)
			{
				ReadState(reader, classId, objectId, restoreDefaults);
			}

			void IPropertyManagerContainer.ResetDirty()
			{
				ResetDirtyState();
			}

			void IPropertyManagerContainer.MakeSetDirty()
			{
				MarkDirty();
			}


			#endregion

			#region DoSomething

			private void WriteState(BinaryWriter writer, int classId, int objectId, bool reportDefaults, out bool anySet, out bool anyDirty)
			{
				propertyManager.SaveState(writer, classId, objectId);
				// These flags are read after the save and report the manager's state back to the
				// caller.
				anySet = propertyManager.IsAnySet;
				anyDirty = propertyManager.IsAnyDirty;
			}
			private void ReadState(BinaryReader reader, int classId, int objectId, bool restoreDefaults)
			{
				propertyManager.RestoreFromState(reader, classId, objectId);
			}

			private void ResetDirtyState()
			{
				propertyManager.ResetDirty();
			}

			private void MarkDirty()
			{
				propertyManager.MakeSetDirty();
			}
			#endregion



			#region IPersistable Members

			void IPersistable.Save(IPersistWriter writer)
			{
				SaveFields(writer);
			}

			private void SaveFields(IPersistWriter writer)
			{
				propertyManager.Save(writer);
				// Size is written without a ShouldSerialize check, unlike Title below.
				writer.WriteGeneric(nameof(Size), size, typeof(T));
				if (propertyManager.ShouldSerialize(writer, 1))
				{
					writer.Write(nameof(Title), title);
				}
			}

			void IPersistable.Load(IPersistReader reader)
			{
				Deserialize(reader);
			}
			#endregion
		}
	}
}
