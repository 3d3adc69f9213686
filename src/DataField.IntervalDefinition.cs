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

			private PropertyManager.ContainerCollection GetContainers()
			{
				// No nested containers, so there is nothing further to walk.
				return null;
			}

			#region IPropertyManagerContainer Members

			/// <summary>
			/// Nested property state is written straight from this object's own property manager.
			/// </summary>
			void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int classId, int objectId, bool reportDefaults, out bool anySet, out bool anyDirty)
			{
				WriteState(writer, classId, objectId, reportDefaults, out anySet, out anyDirty);
			}

			/// <summary>
			/// Restores through the same manager and ids used when writing, so reads must match the
			/// written layout.
			/// </summary>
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

			/// <summary>
			/// Saves the property manager's state, then reports whether any property is set or
			/// dirty so the container can decide what to keep.
			/// </summary>
			private void WriteState(BinaryWriter writer, int classId, int objectId, bool reportDefaults, out bool anySet, out bool anyDirty)
			{
				propertyManager.SaveState(writer, classId, objectId);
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

			/// <summary>
			/// Size is always written; Title is written only when the property manager says
			/// property 1 should be serialized.
			/// </summary>
			private void SaveFields(IPersistWriter writer)
			{
				propertyManager.Save(writer);
				// Written generically with typeof(T) so any size type can be saved and read back.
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
