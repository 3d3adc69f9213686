using System.IO;
using System.Linq;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Wraps an <see cref="ITreeFieldFilteringCondition"/> object and persists it.
	/// </summary>
	public sealed class TreeFieldFilteringConditionContainer : ITreeFieldFilteringCondition, ITreeFilteringCondition, IFilteringCondition, IPersistable, IPropertyManagerContainer
	{
		/// <summary>
		/// Explicit interface members forward to private helpers, keeping the persistence entry
		/// points off the public surface.
		/// </summary>
		void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int version, int flags, bool partial, out bool anyPropertySet, out bool anyDirtyProperty)
        {
            SaveState(writer, version, flags, partial, out anyPropertySet, out anyDirtyProperty);
		}

		void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int version, int flags, bool partial)
        {
            RestoreFromState(reader, version, flags, partial);
		}

		void IPropertyManagerContainer.ResetDirty()
        {
            Reset();
		}

		void IPropertyManagerContainer.MakeSetDirty()
        {
            MakeSetDirty();
		}


		void IPersistable.Save(IPersistWriter writer)
		{
			Save(writer);
		}

		void IPersistable.Load(IPersistReader reader)
		{
			Load(reader);
		}

		private static readonly string[] _propertyNames = { "Condition" };
        private PropertyManager _properties = new PropertyManager(_propertyNames, new int[0]);
		private ITreeFieldFilteringCondition _condition;

		public event ConditionChangedEventHandler ConditionChanged;


		/// <summary>
		/// Gets or sets whether the wrapped condition is mandatory.
		/// </summary>
		public bool Mandatory
		{
			// With no wrapped condition, Mandatory reads false and assignments are silently
			// dropped.
			get { return Condition != null ? Condition.Mandatory : false; }
			set { if (Condition != null) Condition.Mandatory = value; }
		}

		/// <summary>
		/// Specifies the actual condition wrapped by this container.
		/// </summary>
		public ITreeFieldFilteringCondition Condition
		{
			get { return _condition; }
			// The value goes through the property manager at index 0, so it is recorded as set and
			// dirty for state saving. A new condition is reported, so a filter holding this
			// container rebuilds its tree.
			set
			{
				bool changed = _condition != value;
				_condition = _properties.Set(value, 0);
				if (changed)
					OnConditionChanged(ConditionChangedEventArgs.Empty);
			}
		}


		void OnConditionChanged(ConditionChangedEventArgs args)
		{
			var handler = ConditionChanged;

			if (handler != null)
			{
				handler.Invoke(this, args);
			}
		}


		public IOperand<bool> Tree
		{
			get { return Condition != null ? Condition.Tree : null; }
		}

		public bool Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			// An empty container lets every row through, returning true instead of filtering
			// anything out.
			return Condition != null ? Condition.Evaluate(dataRow, dataFields) : true;
		}

		public DataField DataField
		{
			get { return Condition != null ? Condition.DataField : null; }
		}


		/// <summary>
		/// Enables implicit conversion from an instance of the <see cref="TreeFieldFilteringCondition"/> class to an instance of the <see cref="TreeFieldFilteringConditionContainer"/> class.
		/// </summary>
		/// <param name="condition">The instance of the <see cref="TreeFieldFilteringCondition"/> class to conver from.</param>
		/// <returns>The <see cref="TreeFieldFilteringConditionContainer"/> object that wraps the specified <see cref="TreeFieldFilteringCondition"/> object.</returns>
		public static implicit operator TreeFieldFilteringConditionContainer(TreeFieldFilteringCondition condition)
		{
			// A null condition converts to a null container rather than to an empty wrapper.
			return condition != null ? new TreeFieldFilteringConditionContainer() { Condition = condition } : null;
		}

        PropertyManager.ContainerCollection ContainersInfo()
        {
            return null;
        }

        void SaveState(BinaryWriter writer, int version, int flags, bool forceFull, out bool anyPropertySet, out bool anyDirtyProperty)
        {
			_properties.SaveState(writer, version, flags);
			// The set and dirty flags are read after writing, so they reflect the state that was
			// just saved.
			anyPropertySet = _properties.IsAnySet;
			anyDirtyProperty = _properties.IsAnyDirty;
        }

        void RestoreFromState(BinaryReader reader, int version, int flags, bool forceFull)
        {
			_properties.RestoreFromState(reader, version, flags);
        }

        void Reset()
        {
            _properties.ResetDirty();
        }

        void MakeSetDirty()
        {
			_properties.MakeSetDirty();
        }

        void Save(IPersistWriter writer)
        {
            _properties.Save(writer);

            if (_properties.ShouldSerialize(writer, 0))
            {
				// The condition is written only when the manager says property 0 should be
				// serialized.
				writer.WriteObject(_propertyNames[0], _condition, null);
            }
        }

        void Load(IPersistReader reader)
        {
            _properties.Load(reader);

            // A reader style without ApplyProperties means full loading, so anything absent from the stream
            // must fall back to its default.
            bool full = (reader.Style & PersistStyle.ApplyProperties) == 0;
            bool tmp = false;

			if (_properties.ShouldSerialize(reader, 0))
			{
				// tmp reports whether the stream actually held a condition; only then is the
				// loaded value stored as set.
				var condition = (ITreeFieldFilteringCondition)reader.ReadObject(_propertyNames[0], _condition, null, out tmp);

				if (tmp)
				{
					_condition = _properties.Set(condition, 0);
				}
			}

			// In a full load with no condition read, the condition is reset to null so that no
			// earlier value survives.
			if (full && !tmp)
			{
				_condition = _properties.Reset(0, (ITreeFieldFilteringCondition)null);
			}
        }

		private static class Defaults
		{
			public const int Default = 0;
		}
    }
}
