/*
 * Holds the filter settings for one DataField: a FilterOn flag, an Enabled flag and a monitored
 * collection of condition containers. Adding a condition, changing any hooked condition, toggling
 * FilterOn or calling ForceChange all end in the ConditionsChanged event, so listeners need only
 * that one event to re-apply filtering. A PropertyManager records which of the slots have been
 * explicitly set. Save and Load consult it per slot, and the IPropertyManagerContainer members
 * pass state work down to Conditions and DataField as nested containers. Load re-hooks change
 * notifications only as its last step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class FieldFiltering : IPersistable, IPropertyManagerContainer
    {
        /// <summary>
        /// Tracks set and dirty state per slot; the slot indexes below must match the positions in
        /// PropertyNames.
        /// </summary>
        private PropertyManager properties = new PropertyManager(PropertyNames, 3);

        private static readonly string[] PropertyNames = 
            new string[] { "FilterOn", "Conditions", "DataField", "Enabled" };
        private static class PropertyIndexes
        {
            public const int FilterOnIndex = 0;
            public const int ConditionsIndex = 1;
            public const int DataFieldIndex = 2;
            public const int EnabledIndex = 3;
        }

        /// <summary>
        /// Stored outside the property manager; Save writes it every time and no slot Set call
        /// records it.
        /// </summary>
        bool enabled;
        DataField field;
        MonitoredCollection<TreeFieldFilteringConditionContainer> conditions;

        bool filterOn;

        EventHandler conditionsChanged;
        EventHandler filterOnChanged;


        /// <summary>
        /// Used when the object is built by the persistence layer; leaves conditions and field
        /// unset until Load assigns them.
        /// </summary>
        FieldFiltering()
        {
        }

        public FieldFiltering(DataField field)
        {
            // The collection is recorded as an explicitly set slot, and its list events are hooked
            // right away so additions raise ConditionsChanged.
            this.Conditions = properties.Set(new MonitoredCollection<TreeFieldFilteringConditionContainer>(),
                PropertyIndexes.ConditionsIndex); 
            this.Conditions.CollectionChanged += new ListChangedEventHandler(OnConditionsChanged);
            this.DataField = properties.Set(field, PropertyIndexes.DataFieldIndex);
        }


        /// <summary>
        /// Called at the end of Load, because a collection read from a stream has no handlers
        /// attached: each existing condition and the collection itself get hooked here.
        /// </summary>
        void SubscribeToConditions()
        {
            foreach (TreeFieldFilteringConditionContainer condition in this.Conditions)
                condition.ConditionChanged += new ConditionChangedEventHandler(this.OnConditionChanged);
            this.Conditions.CollectionChanged += new ListChangedEventHandler(OnConditionsChanged);
        }

        /// <summary>
        /// Any list change raises ConditionsChanged, but only an ItemAdded entry also hooks the new
        /// item. For example, adding at index 2 reads Conditions[2] and subscribes to its
        /// ConditionChanged; a null item is skipped.
        /// </summary>
        void OnConditionsChanged(Object sender, ListChangedEventArgs e)
        {
            TreeFieldFilteringConditionContainer value = null;
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                value = this.Conditions[e.NewIndex];
                if (value != null)
                    value.ConditionChanged += new ConditionChangedEventHandler(this.OnAddedConditionChanged);
            }
            OnConditionsChanged(EventArgs.Empty);
        }

        protected void OnFilterOnChanged(EventArgs e)
        {
            // The delegate is copied to a local so that the null check and the call use the same
            // snapshot, even if a handler is removed meanwhile.
            EventHandler handler = filterOnChanged;

            // Listeners always get EventArgs.Empty; the argument passed in is ignored.
            if( handler != null ) handler( this, EventArgs.Empty );
        }

        protected void OnConditionsChanged(EventArgs e)
        {
            EventHandler handler = conditionsChanged;

            // Raised with EventArgs.Empty whatever the caller passed in.
            if( handler != null ) handler( this, EventArgs.Empty );
        }

        /// <summary>
        /// Custom accessors update the delegate field lock-free. Each pass combines onto a snapshot
        /// and swaps it in only if the field still equals that snapshot; otherwise the loop retries
        /// with the new value.
        /// </summary>
        public event EventHandler ConditionsChanged {
            add {
                EventHandler handler, comparand;
                do {
                    handler = conditionsChanged;
                    comparand = handler;
                    handler = (EventHandler)Delegate.Combine(handler, value);
                    // CompareExchange returns the value it found. A match with comparand means the
                    // swap took effect and the loop ends.
                    handler = System.Threading.Interlocked.CompareExchange(ref conditionsChanged, handler, comparand);
                } while (handler != comparand);
            }
            remove {
                EventHandler handler, comparand;
                do {
                    handler = conditionsChanged;
                    comparand = handler;
                    handler = (EventHandler)Delegate.Remove(handler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref conditionsChanged, handler, comparand);
                } while (handler != comparand);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern as ConditionsChanged, applied to the filterOnChanged
        /// field.
        /// </summary>
        public event EventHandler FilterOnChanged {
            add {
                EventHandler handler, comparand;
                do {
                    handler = filterOnChanged;
                    comparand = handler;
                    handler = (EventHandler)Delegate.Combine(handler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref filterOnChanged, handler, comparand);
                } while (handler != comparand);
            }
            remove {
                EventHandler handler, comparand;
                do {
                    handler = filterOnChanged;
                    comparand = handler;
                    handler = (EventHandler)Delegate.Remove(handler, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref filterOnChanged, handler, comparand);
                } while (handler != comparand);
            }
        }

        public bool FilterOn
        {
            get { return filterOn; }
            set
            {
                // Returning early on an unchanged value means no events fire and the slot is not
                // marked set again.
                if (filterOn == value)
                    return;
                // Marks the slot as set, so ShouldSerializeFilterOn returns true afterwards. Then
                // both events fire: FilterOnChanged first, then ConditionsChanged, since turning
                // the filter on or off changes the effective filtering.
                filterOn = properties.Set(value, PropertyIndexes.FilterOnIndex);
                OnFilterOnChanged(EventArgs.Empty);
                OnConditionsChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets/Sets a value that specifies if filtering is enabled.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                // No change event is raised, and the property manager is not told.
                enabled = value;
            }
        }        

        public DataField DataField
        {
            get { return field; }
            private set { field = value; }
        }

        public MonitoredCollection<TreeFieldFilteringConditionContainer> Conditions
        {
            get { return conditions; }
            private set { conditions = value; }
        }

        /// <summary>
        /// Raises ConditionsChanged with no actual change, for callers that need listeners to
        /// re-evaluate.
        /// </summary>
        public void ForceChange()
        {
            OnConditionsChanged(EventArgs.Empty);
        }


        // IPropertyManagerContainer impl -----------------------------------------------------------

        PropertyManager.ContainerCollection GetNestedPropertyManagers()
        {
            // A new container list is built on each call, holding the two nested objects under
            // their own slot indexes.
            PropertyManager.ContainerCollection containers = new PropertyManager.ContainerCollection(2);
            containers.Add(this.Conditions, PropertyIndexes.ConditionsIndex);
            containers.Add(this.DataField, PropertyIndexes.DataFieldIndex);
            return containers;
        }

        void ResolveNestedProperties(BinaryWriter writer, int parentIndex, int stateIndex, bool disableCompression, out bool forceChildren, out bool forceNested)
        {
            // This object's own state is written first at parentIndex. The nested managers follow
            // one level deeper, starting from state index 0, and they may set the out flags, which
            // start as false.
            this.properties.SaveState(writer, parentIndex, stateIndex);
            forceNested = forceChildren = false;
            this.GetNestedPropertyManagers().ResolveNestedProperties(
                ref this.properties, writer, parentIndex + 1, 0, disableCompression, ref forceChildren, ref forceNested);
        }

        void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int parentIndex,
    int stateIndex, bool disableCompression, out bool forceChildren, out bool forceNested)
        {
            this.ResolveNestedProperties(writer, parentIndex, stateIndex, disableCompression, out forceChildren, out forceNested);
        }

        void RestorePropertyManagers(BinaryReader reader, int parentIndex, int stateIndex, bool isDataContext)
        {
            // Mirrors the save order (own state, then nested at parentIndex + 1) so that the
            // reader consumes the stream in the order it was written.
            this.properties.RestoreFromState(reader, parentIndex, stateIndex);
            this.GetNestedPropertyManagers().RestorePropertyManagers(ref this.properties, reader, parentIndex + 1, 0, isDataContext);
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int parentIndex, int stateIndex, bool isDataContext)
        {
            this.RestorePropertyManagers(reader, parentIndex, stateIndex, isDataContext);
        }

        void ResetDirty()
        {
            // Dirty flags are cleared through the nested container list together with this
            // object's manager, passed by ref.
            this.GetNestedPropertyManagers().ResetDirty(ref this.properties);
        }

        void IPropertyManagerContainer.ResetDirty()
        {
            this.ResetDirty();
        }

        void MakeSetDirty()
        {
            // Marks the nested containers and this manager as set or dirty through the same
            // container list.
            this.GetNestedPropertyManagers().MakeSetDirty(ref this.properties);
        }

        void IPropertyManagerContainer.MakeSetDirty()
        {
            this.MakeSetDirty();
        }

        // IPersistable impl -----------------------------------------------

        void IPersistable.Save(IPersistWriter writer)
        {
            this.Save(writer);
        }


        void Save(IPersistWriter writer)
        {
            // Manager state goes first, so the ShouldSerialize checks below can consult it for
            // this writer.
            properties.Save(writer);

            if (properties.ShouldSerialize(writer, PropertyIndexes.FilterOnIndex))
                writer.Write("FilterOn", this.filterOn);
            if (this.properties.ShouldSerialize(writer, PropertyIndexes.ConditionsIndex))
                writer.WriteCollection("Conditions", this.Conditions,
                    typeof(MonitoredCollection<TreeFieldFilteringConditionContainer>),
                    typeof(TreeFieldFilteringConditionContainer));
            if (properties.ShouldSerialize(writer, PropertyIndexes.DataFieldIndex))
                writer.WriteObject("DataField", this.DataField, null);
            // Enabled has no gate and is written on every save.
            writer.Write("Enabled", this.Enabled);
        }

        void IPersistable.Load(IPersistReader reader)
        {
            this.Load(reader);
        }

        void Load(IPersistReader reader)
        {
            bool loaded;
            // Manager state is read first, because every ShouldSerialize check below depends on
            // it.
            properties.Load(reader);

            // Defaulting is on when bit 0 of reader.Style is clear. With it on, each value missing
            // from the stream is reset to its default; with it off, the current value is kept.
            bool defaulting = ((int)reader.Style & 1) == 0;

            // The flag is cleared before each block, so a value found for an earlier property
            // never counts as loaded for a later one.
            loaded = false;
            if (properties.ShouldSerialize(reader, PropertyIndexes.FilterOnIndex))
            {
                bool filterOnValue = false;
                loaded = reader.Read("FilterOn", ref filterOnValue);
                if (loaded)
                    this.filterOn = properties.Set(filterOnValue, PropertyIndexes.FilterOnIndex);
            }
            if (defaulting && !loaded)
                this.ResetFilterOn();

            loaded = false;
            if (properties.ShouldSerialize(reader, PropertyIndexes.ConditionsIndex))
            {
                // The current collection is passed to ReadCollection, and the collection it
                // returns replaces Conditions only if something was actually read.
                MonitoredCollection<TreeFieldFilteringConditionContainer> conditionsValue =
                    (MonitoredCollection<TreeFieldFilteringConditionContainer>)
                        reader.ReadCollection("Conditions", this.Conditions,
                        typeof(MonitoredCollection<TreeFieldFilteringConditionContainer>),
                        typeof(TreeFieldFilteringConditionContainer), out loaded);
                if (loaded)
                    Conditions = properties.Set(conditionsValue, PropertyIndexes.ConditionsIndex);
            }
            // With defaulting on and no Conditions in the stream, the slot is reset and the
            // collection becomes a new empty one.
            if (defaulting && !loaded)
                Conditions = properties.Reset(PropertyIndexes.ConditionsIndex, new MonitoredCollection<TreeFieldFilteringConditionContainer>());

            loaded = false;
            if (properties.ShouldSerialize(reader, PropertyIndexes.DataFieldIndex))
            {
                DataField dataFieldValue =
                    (DataField)reader.ReadObject("DataField", this.DataField, null, out loaded);
                if (loaded)
                    this.DataField = properties.Set(dataFieldValue, PropertyIndexes.DataFieldIndex);
            }
            // Without defaulting, a DataField missing from the stream keeps its current value;
            // with defaulting, the slot is reset and the field becomes null.
            if (defaulting && !loaded)
                this.DataField = properties.Reset(PropertyIndexes.DataFieldIndex, (DataField)null);

            loaded = false;
            // Reading Enabled depends on the Enabled slot check, even though Save writes Enabled
            // without one.
            if (properties.ShouldSerialize(reader, PropertyIndexes.EnabledIndex))
            {
                bool enabledValue = false;
                loaded = reader.Read("Enabled", ref enabledValue);
                if (loaded)
                    this.Enabled = enabledValue;
            }
            if (defaulting && !loaded)
                this.Enabled = false;

            // Runs after all values are in place, so the collection and conditions loaded above
            // raise ConditionsChanged from here on.
            this.SubscribeToConditions();
        }

        bool ShouldSerializeFilterOn()
        {
            // True only once FilterOn has been set through the setter or by Load; a reset clears
            // it.
            return properties.IsSet(PropertyIndexes.FilterOnIndex);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetFilterOn()
        {
            // Clears the slot and sets the field to false without raising either event.
            this.filterOn = properties.Reset(PropertyIndexes.FilterOnIndex, false);
        }

        private void OnConditionChanged(object sender, ConditionChangedEventArgs e)
        {
            // Fires for conditions hooked by SubscribeToConditions after Load.
            OnConditionsChanged(EventArgs.Empty);
        }

        private void OnAddedConditionChanged(object sender, ConditionChangedEventArgs e)
        {
            // Fires for conditions hooked when they were added to the collection; like the handler
            // above, it forwards to ConditionsChanged.
            OnConditionsChanged(EventArgs.Empty);
        }
    }
}
