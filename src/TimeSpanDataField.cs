using System;
using System.Collections.Generic;
using System.ComponentModel;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Internal;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Expressions;
using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

namespace SysaVo.WinForms.Data
{
    /// <summary>
    ///     Represents the data field that stores and aggregates <see cref="TimeSpan"/> values.
    /// </summary>
    ///     
    /// <remarks>
    ///     <para>
    ///         <see cref="TimeSpanDataField"/> supports <see cref="TimeSpan"/> type that can represent a period of time.
    ///         The following aggregations are supported by default:
    ///         <list type="bullet">
    ///             <item>Max</item>
    ///             <item>Min</item>
    ///             <item>First</item>
    ///             <item>Last</item>
    ///         </list>
    ///         You can create and add custom aggregations if needed.
    ///     </para>
    ///     <para>
    ///         The following grouping methods are supported by default:
    ///         <list type="bullet">
    ///             <item>Constant</item>
    ///             <item>EqualValue</item>
    ///             <item>FixedSizeInterval</item>
    ///             <item>VariableSizeInterval</item>
    ///         </list>
    ///         You can create and add custom grouping algorithm as well.
    ///     </para>
    /// </remarks>
    public sealed class TimeSpanDataField : DataField, IPropertyManagerContainer
    {
        /// <summary>
        /// Backing field for Precision; it holds a meaningful value only once the PrecisionIndex
        /// slot in the manager is set, and DefaultFormat checks that slot instead of trusting this
        /// field.
        /// </summary>
        TimeSpanPrecision precision;
        /// <summary>
        /// Property names are listed in the same order as the constants in PropertyIndexes, so
        /// entry 0 is AggregationMethod, 1 is GroupMembership and 2 is Precision; reordering either
        /// list breaks the index mapping.
        /// </summary>
        static readonly string[] propertyNames = new string[] { "AggregationMethod", "GroupMembership", "Precision" };
        /// <summary>
        /// Stays null until it is set, loaded or first read through AggregationMethodPrivate, which
        /// then fills in Min.
        /// </summary>
        IAggregationMethod<TimeSpan?> aggregationMethod;
        /// <summary>
        /// Stays null until it is set, loaded or first read through GroupMembership, which then
        /// fills in EqualValue.
        /// </summary>
        IGroupMembership<TimeSpan?> groupMembership;
        /// <summary>
        /// Tracks the set and dirty state of the three properties by index; Save, Load and the
        /// nested-manager methods all go through this instance.
        /// </summary>
        PropertyManager manager = new PropertyManager(propertyNames, new int[0]);

        #region Constructors
        /// <summary>
        ///     Initializes a new instance of the <see cref="TimeSpanDataField"/> class.
        /// </summary>
        public TimeSpanDataField()
        {
            // Fixes the field's value type to TimeSpan; SupportsDataType accepts both TimeSpan and
            // TimeSpan? as matching this type.
            this.Type = typeof(TimeSpan);
        }
        #endregion

        /// <summary>
        /// Called at the end of Load so that a group membership read from the stream is bound to
        /// this field's extractor before it is used; the reader argument is not consulted.
        /// </summary>
        void EnsureGroupMembershipList(IPersistReader reader)
        {
            // Skips the call when nothing was loaded or set; the GroupMembership getter creates
            // and initializes a default on first read instead.
            if (groupMembership != null)
            {
                // Initialize is called again even when the instance was already bound before
                // loading.
                this.groupMembership.Initialize(ExtractFunc, this);
            }
        }

        /// <summary>
        /// Returns null for any row that is not a boxed TimeSpan, so the aggregation and grouping
        /// code sees non-TimeSpan rows as missing values rather than failing.
        /// </summary>
        TimeSpan? ExtractFunc(object row)
        {
            return row as TimeSpan?;
        }

        #region Leaf operands

        /// <summary>
        ///     Creates item operand proxy for <see cref="DataField"/>. If you implement your own DataField, you have to override this method.
        /// </summary>
        ///     
        /// <param name="value">
        ///     Value that item operand proxy should represent.
        /// </param>
        /// 
        /// <returns>
        ///     Created item operand proxy instance.
        /// </returns>
        protected internal override ILeafOperand CreateLeafOperand(object value)
        {
            // Null is rejected outright; a constant operand always carries a concrete TimeSpan.
            if (value == null)
            {
                throw new ArgumentException("value cannot be null", "value");
            }
            else
            {
                // The leaf is created before conversion so the conversion failure below can be
                // reported with its own message.
                TimeSpanLeaf leaf = new TimeSpanLeaf();

                try
                {
                    // Convert.ChangeType needs the value to implement IConvertible; a value that
                    // is already a TimeSpan is returned as it is, while other types usually throw,
                    // and that exception is wrapped below.
                    leaf.Value = (TimeSpan)Convert.ChangeType(value, typeof(TimeSpan));
                    return leaf;
                }
                catch (Exception ex)
                {
                    // The original exception is kept as the inner exception, so the caller can see
                    // why the conversion failed.
                    throw new ArgumentException(string.Format("value='{0}' cannot be converted to TimeSpan", value), "value", ex);
                }
            }
        }

        /// <summary>
        ///     Creates unbound leaf operand that represents the current value of the data field.
        /// </summary>
        ///     
        /// <returns>
        ///     Leaf operand bound to this data field.
        /// </returns>
        protected internal override ILeafOperand CreateLeafOperand()
        {
            // Unlike the overload that takes a value, this leaf holds the field itself, so it is
            // evaluated against the field's current value rather than a fixed constant.
            TimeSpanLeaf leaf = new TimeSpanLeaf();

            leaf.Value = this;

            return leaf;
        }
        #endregion

        /// <summary>
        ///     Gets default format used to display values, depending on <see cref="Precision"/>.
        /// </summary>
        public override string DefaultFormat
        {
            get
            {
                // Precision only shapes the format once it has been set explicitly; until then the
                // standard "g" TimeSpan format is used, even though ResetPrecision would report
                // Millisecond.
                if (!this.manager.IsSet(PropertyIndexes.PrecisionIndex))
                    return "g";

                // Each step up in precision removes the smallest unit. For example, 1 day 2 h 3
                // min 4.5 s shows as "1:2:03:04.500" at Millisecond and as "1:2:03" at Minute.
                switch (precision)
                {
                    case TimeSpanPrecision.Millisecond:
                        return "d:h:mm:ss.fff";

                    case TimeSpanPrecision.Second:
                        return "d:h:mm:ss";

                    case TimeSpanPrecision.Minute:
                        return "d:h:mm";

                    case TimeSpanPrecision.Hour:
                        return "d:h";

                    case TimeSpanPrecision.Day:
                        return "d";
                }

                // Reached only by an enum value outside the declared members, for example one cast
                // from a stored integer; such values fall back to the day-only format.
                return "d";
            }
        }

        /// <summary>
        ///     Gets whether the value of the specified type is supported by the class or not.
        /// </summary>
        ///     
        /// <param name="type">
        ///     Type to check for support.
        /// </param>
        /// 
        /// <returns>
        ///     <c>True</c> if specified type is <see cref="TimeSpan"/>, <c>false</c> otherwise.
        /// </returns>
        public static bool SupportsDataType(Type type)
        {
            // Unwraps Nullable so that both TimeSpan and TimeSpan? are reported as supported.
            Type dataType = Nullable.GetUnderlyingType(type) ?? type;
            return dataType == typeof(TimeSpan);
        }

        /// <summary>
        /// Gets or sets precision that defines the default display format of <see cref="TimeSpan"/> values.
        /// </summary>
        [NotifyParentProperty(true)]
        [XmlDescription("TimeSpanDataField.Precision")]
        public TimeSpanPrecision Precision
        {
            get
            {
                return this.precision;
            }
            set
            {
                // The manager marks the Precision slot as set and hands the value back, so the
                // field and the set flag stay in step; DefaultFormat relies on that flag.
                this.precision = this.manager.Set(value, PropertyIndexes.PrecisionIndex);
            }
        }

        /// <summary>
        ///     Converts <see cref="TimeSpan"/> value to a string by given <see cref="DataField.Format"/>.
        /// </summary>
        ///     
        /// <param name="value">
        ///     Value to format. The value is <see cref="TimeSpan"/> type.
        /// </param>
        ///     
        /// <returns>
        ///     Formatted string representation of the passed in <see cref="TimeSpan"/> value.
        /// </returns>
        public override string FormatValue(object value)
        {
            // The cast throws on null or on any non-TimeSpan value, so callers must pass only real
            // TimeSpan values here.
            return Internal.TimeSpanFormat.Format((TimeSpan)value, this.Format, this.Culture);
        }

        #region IPersistable Members
        /// <summary>
        /// Only the group membership owns nested managers; the aggregation method is not included,
        /// so its state is not part of the nested-manager stream.
        /// </summary>
        PropertyManager.ContainerCollection BuildManagerContainers()
        {
            // Capacity 1 matches the single container added below.
            PropertyManager.ContainerCollection result = new PropertyManager.ContainerCollection(1);

            // The "as" cast gives null when the membership does not implement
            // IPropertyManagerContainer, and it is also null before a membership is assigned; the
            // collection is given that null as it is.
            result.Add(groupMembership as IPropertyManagerContainer, 1);
            return result;
        }

        /// <summary>
        ///     Method is expected to re-wire all nested property managers according to new placement.
        /// </summary>
        /// 
        /// <param name="savedPropertyManagers">
        ///     Stream of saved property managers.
        /// </param>
        /// 
        /// <param name="level">
        ///     Depth level of this property manager instance in nested hierarchy.
        /// </param>
        /// 
        /// <param name="index">
        ///     Index of this property manager instance at the given depth level.
        /// </param>
        /// 
        /// <param name="isAnyPropertySet">
        ///     Should return true if any property is set in this container (including nested property managers).
        /// </param>
        /// 
        /// <param name="isAnyPropertyDirty">
        ///     Should return true if any property is dirty in this container (including nested property managers).
        /// </param>
        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index,
            bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            // This manager is written first at (level, index), then the base at level + 1 slot 0
            // and the membership at level + 1 slot 1; RestorePropertyManagers must read them back
            // in exactly this order and at the same positions.
            manager.SaveState(savedPropertyManagers, level, index);
            // The base fills in the out flags first, and the container call below can only add to
            // them, because it takes them by reference.
            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

            // The manager is passed by reference, so the collection can update this field's
            // manager when it resolves the nested state.
            this.BuildManagerContainers().ResolveNestedProperties(ref manager, savedPropertyManagers, level + 1, 1, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
        }

        /// <summary>
        ///     Method is expected to restore state of nested property managers from a given stream.
        /// </summary>
        /// 
        /// <param name="savedPropertyManagers">
        ///     Stream of saved property managers.
        /// </param>
        /// 
        /// <param name="level">
        ///     Depth level of this property manager instance in nested hierarchy.
        /// </param>
        /// 
        /// <param name="index">
        ///     Index of this property manager instance at the given depth level.
        /// </param>
        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            // Mirrors ResolveNestedProperties: own state at (level, index), base at level + 1 slot
            // 0, membership at level + 1 slot 1; any change in order must be made in both methods.
            this.manager.RestoreFromState(savedPropertyManagers, level, index);
            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);

            this.BuildManagerContainers().RestorePropertyManagers(ref manager, savedPropertyManagers, level + 1, 1, reverseOperations);
        }

        /// <summary>
        ///     Marks all properties as non-dirty.
        /// </summary>
        protected override void ResetDirty()
        {
            base.ResetDirty();
            // Also clears dirty flags in the nested group membership manager, not only in the base
            // properties.
            this.BuildManagerContainers().ResetDirty(ref manager);
        }

        /// <summary>
        ///     Marks all properties as dirty.
        /// </summary>
        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();
            // Also marks properties in the nested group membership manager as dirty.
            this.BuildManagerContainers().MakeSetDirty(ref manager);
        }

        /// <summary>
        ///     When overridden in a derived class, allows the class to persist its state into a provided <see cref="IPersistWriter"/> instance.
        /// </summary>
        ///     
        /// <param name="writer">
        ///     An <see cref="IPersistWriter"/> used to store the object's persistent state.
        /// </param>
        [CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            // Base state is written first, and Load reads it first in the same order.
            base.Save(writer);

            // The manager's own record is written before the property values, so on load the
            // manager already knows which values to expect.
            this.manager.Save(writer);

            // Each property is written only when the manager reports it as needing it for this
            // writer, so defaults that were never set are left out.
            if (this.manager.ShouldSerialize(writer, PropertyIndexes.AggregationMethodIndex))
            {
                writer.WriteObject("AggregationMethod", this.aggregationMethod, null);
            }

            if (this.manager.ShouldSerialize(writer, PropertyIndexes.GroupMembershipIndex))
            {
                writer.WriteObject("GroupMembership", this.groupMembership, null);
            }

            if (this.manager.ShouldSerialize(writer, PropertyIndexes.PrecisionIndex))
            {
                // Written as ulong with its enum type so that ReadEnum in Load can turn it back
                // into TimeSpanPrecision.
                writer.WriteEnum("Precision", (ulong)this.precision, typeof(TimeSpanPrecision));
            }
        }

        /// <summary>
        ///     When overridden in a derived class, allows the class to read its state from a provided <see cref="IPersistReader"/> instance.
        /// </summary>
        ///     
        /// <param name="reader">
        ///     An <see cref="IPersistReader"/> to be used to read the object's persistent state.
        /// </param>
        [CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            // Order mirrors Save: base, manager, then the properties in the same sequence.
            base.Load(reader);

            this.manager.Load(reader);
            // When the reader is not applying properties on top of the current state, any property
            // missing from the stream is reset to its default; otherwise the current value is
            // kept.
            bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;

            bool isSetAggregationMethod = false;
            if (this.manager.ShouldSerialize(reader, PropertyIndexes.AggregationMethodIndex))
            {
                // The current value is passed in so the reader can fill an existing instance; the
                // cast throws if the stream holds a different kind of object.
                IAggregationMethod<TimeSpan?> aggregationMethodValue = (IAggregationMethod<TimeSpan?>)reader.ReadObject("AggregationMethod", this.aggregationMethod, null, out isSetAggregationMethod);

                if (isSetAggregationMethod)
                {
                    this.aggregationMethod = this.manager.Set(aggregationMethodValue, PropertyIndexes.AggregationMethodIndex);
                }
            }

            // isSetAggregationMethod stays false when the manager skipped the property, so with
            // resetMissing a skipped property is reset as well.
            if (resetMissing && !isSetAggregationMethod)
            {
                ResetAggregationMethod();
            }

            bool isSetGroupMembership = false;
            if (this.manager.ShouldSerialize(reader, PropertyIndexes.GroupMembershipIndex))
            {
                IGroupMembership<TimeSpan?> groupMembershipValue = (IGroupMembership<TimeSpan?>)reader.ReadObject("GroupMembership", this.groupMembership, null, out isSetGroupMembership);

                if (isSetGroupMembership)
                {
                    this.groupMembership = this.manager.Set(groupMembershipValue, PropertyIndexes.GroupMembershipIndex);
                }
            }

            // Resetting nulls the membership, so the next read of GroupMembership builds a fresh
            // EqualValue default.
            if (resetMissing && !isSetGroupMembership)
            {
                ResetGroupMembership();
            }

            bool isSetPrecision = false;
            if (this.manager.ShouldSerialize(reader, PropertyIndexes.PrecisionIndex))
            {
                TimeSpanPrecision precisionValue = (TimeSpanPrecision)reader.ReadEnum("Precision", typeof(TimeSpanPrecision), out isSetPrecision);

                if (isSetPrecision)
                {
                    this.precision = this.manager.Set(precisionValue, PropertyIndexes.PrecisionIndex);
                }
            }

            // ResetPrecision stores Millisecond but clears the set flag, so DefaultFormat goes
            // back to "g".
            if (resetMissing && !isSetPrecision)
            {
                ResetPrecision();
            }

            // Must run after the membership has been loaded, because it binds the loaded instance
            // to this field's extractor.
            EnsureGroupMembershipList(reader);
        }
        #endregion

        /// <summary>
        /// Found by the designer through naming convention; true only while the property is
        /// explicitly set.
        /// </summary>
        bool ShouldSerializeAggregationMethod()
        {
            return this.manager.IsSet(PropertyIndexes.AggregationMethodIndex);
        }

        /// <summary>
        ///     Resets <see cref="AggregationMethod"/> property to its default value.
        /// </summary>
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void ResetAggregationMethod()
        {
            // Null is stored rather than a default instance, so AggregationMethodPrivate creates a
            // Min instance on the next read.
            this.aggregationMethod = this.manager.Reset<IAggregationMethod<TimeSpan?>>(PropertyIndexes.AggregationMethodIndex, null);
        }

        bool ShouldSerializeGroupMembership()
        {
            return this.manager.IsSet(PropertyIndexes.GroupMembershipIndex);
        }

        /// <summary>
        ///     Resets <see cref="GroupMembership"/> property to its default value.
        /// </summary>
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void ResetGroupMembership()
        {
            // Null is stored so the GroupMembership getter later creates and initializes the
            // EqualValue default.
            this.groupMembership = this.manager.Reset<IGroupMembership<TimeSpan?>>(PropertyIndexes.GroupMembershipIndex, null);
        }

        bool ShouldSerializePrecision()
        {
            return this.manager.IsSet(PropertyIndexes.PrecisionIndex);
        }

        /// <summary>
        ///     Resets <see cref="Precision"/> property to its default value.
        /// </summary>
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void ResetPrecision()
        {
            // The reset value is Millisecond, but the cleared set flag keeps DefaultFormat at "g"
            // until Precision is set again.
            this.precision = this.manager.Reset(PropertyIndexes.PrecisionIndex, TimeSpanPrecision.Millisecond);
        }

        /// <summary>
        /// Lazily fills in Min as the default; the loop body runs at most once and works like an
        /// if, and the default is stored without marking the property as set, so it is not saved.
        /// </summary>
        IAggregationMethod<TimeSpan?> AggregationMethodPrivate
        {
            get
            {
                while (this.aggregationMethod == null)
                {
                    this.aggregationMethod = AggregationMethods.Min;
                    break;
                }
                return this.aggregationMethod;
            }
        }

        /// <summary>
        ///     When implemented in a derived class, gets or sets <see cref="IAggregationMethod"/> instance that defines how values are aggregated.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public override IAggregationMethod AggregationMethod
        {
            get
            {
                return AggregationMethodPrivate;
            }
            set
            {
                // The cast throws if the value is not an IAggregationMethod<TimeSpan?>; a null
                // value gets past the cast but fails on DisplayName below.
                this.aggregationMethod = this.manager.Set((IAggregationMethod<TimeSpan?>)value, PropertyIndexes.AggregationMethodIndex);

                // Entries are matched by DisplayName, so a new method with the same display name
                // takes over the existing slot and keeps its position instead of being added
                // twice.
                for (int i = 0; i < AggregationMethodList.Count; i++)
                {
                    if (this.aggregationMethod.DisplayName == AggregationMethodList[i].DisplayName)
                    {
                        AggregationMethodList.RemoveAt(i);
                        AggregationMethodList.Insert(i, this.aggregationMethod);
                        InvalidateData();
                        return;
                    }
                }

                // A method with a new display name is appended, so the list grows by one each time
                // such a method is assigned.
                AggregationMethodList.Add(this.aggregationMethod);
                InvalidateData();
            }
        }

        /// <summary>
        ///     When implemented in a derived class, gets or sets <see cref="IGroupMembership"/> instance that defines how items are grouped.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public override IGroupMembership GroupMembership
        {
            get
            {
                // The default is created on first read, initialized with the extractor and stored
                // without a set flag, so it is neither saved nor counted as set.
                if (this.groupMembership == null)
                {
                    this.groupMembership = GroupMemberships.EqualValue;
                    this.groupMembership.Initialize(ExtractFunc, this);
                }
                return this.groupMembership;
            }
            set
            {
                // The cast throws for memberships of other element types; a null value gets past
                // it but fails on Initialize.
                this.groupMembership = this.manager.Set((IGroupMembership<TimeSpan?>)value, PropertyIndexes.GroupMembershipIndex);
                this.groupMembership.Initialize(ExtractFunc, this);
                // Unlike AggregationMethod, there is no duplicate check here, so assigning
                // memberships repeatedly adds an entry each time.
                GroupMembershipList.Add(this.groupMembership);
                InvalidateData();
            }
        }

        /// <summary>
        ///     Gets default <see cref="IAggregationMethod"/> list for this field.
        /// </summary>
        protected override IAggregationMethod[] DefaultAggregationMethodList
        {
            get
            {
                // A new array with new instances is built on every read; the order here is the
                // order in which the methods are offered.
                return new IAggregationMethod[] { AggregationMethods.Max, AggregationMethods.Min, AggregationMethods.First, AggregationMethods.Last };
            }
        }

        /// <summary>
        ///     Gets default <see cref="IGroupMembership"/> list for this field.
        /// </summary>
        protected override IGroupMembership[] DefaultGroupMembershipList
        {
            get
            {
                // New instances on every read; the order here is the order in which groupings are
                // offered.
                return new IGroupMembership[] { GroupMemberships.Constant, GroupMemberships.EqualValue, GroupMemberships.FixedSizeInterval, GroupMemberships.VariableSizeInterval };
            }
        }

        /// <summary>
        ///     Aggregates values of the given group by the current aggregation method.
        /// </summary>
        /// 
        /// <param name="group">
        ///     Group whose values are aggregated.
        /// </param>
        /// 
        /// <returns>
        ///     Aggregated value of the group.
        /// </returns>
        protected internal override object AggregateGroup(IDataGroup group)
        {
            // Uses the private getter so that aggregation with no explicit method falls back to
            // Min, and rows are turned into values through ExtractFunc.
            return this.Aggregate<TimeSpan?>(group, this.AggregationMethodPrivate, ExtractFunc);
        }

        /// <summary>
        ///     When overridden in a derived class returns a new group editor instance of particular type group filter type.
        /// </summary>
        /// 
        /// <returns>
        ///     New group editor of particular type.
        /// </returns>
        protected override IFilteringConditionEditorFactory[] GetDefaultConditionEditorList()
        {
            // The order of this array is the order in which conditions are offered to the user.
            return new IFilteringConditionEditorFactory[] { TimeSpanDataField.EditorFactories.Equal,  TimeSpanDataField.EditorFactories.NotEqual, 
                TimeSpanDataField.EditorFactories.LessThan, TimeSpanDataField.EditorFactories.LessThanEqual, 
                TimeSpanDataField.EditorFactories.GreaterThan, TimeSpanDataField.EditorFactories.GreaterThanEqual
            };
        }

        /// <summary>
        /// Contains list of defaults condition editors for TimeSpan data field.
        /// </summary>
        public static class EditorFactories
        {
            /// <summary>
            /// Gets condition editor that checks whether filtered property equals a given value.
            /// </summary>
            public static ConditionEditorBase Equal
            {
                get
                {
                    // Each getter returns a new editor, so callers never share editor state.
                    return new TimeSpanEqualConditionEditor();
                }
            }

            /// <summary>
            /// Gets condition editor that checks whether filtered property does not equal to a given value.
            /// </summary>
            public static ConditionEditorBase NotEqual
            {
                get
                {
                    return new NotEqualConditionEditor2();
                }
            }

            /// <summary>
            /// Gets condition editor that checks whether filtered property is less than to a given value.
            /// </summary>
            public static ConditionEditorBase LessThan
            {
                get
                {
                    return new LessThanConditionEditor2();
                }
            }

            /// <summary>
            /// Gets condition editor that checks whether filtered property is less or equal than to a given value.
            /// </summary>
            public static ConditionEditorBase LessThanEqual
            {
                get
                {
                    return new LessThanEqualConditionEditor2();
                }
            }

            /// <summary>
            /// Gets condition editor that checks whether filtered property is greater than to a given value.
            /// </summary>
            public static ConditionEditorBase GreaterThan
            {
                get
                {
                    return new GreaterThanConditionEditor2();
                }
            }

            /// <summary>
            /// Gets condition editor that checks whether filtered property is greater or equal than to a given value.
            /// </summary>
            public static ConditionEditorBase GreaterThanEqual
            {
                get
                {
                    return new GreaterThanEqualConditionEditor2();
                }
            }
        }

        #region FixedSizeIntervalGrouping
        /// <summary>
        /// Contains predefined group memberships for <see cref="TimeSpanDataField"/>.
        /// </summary>
        public static class GroupMemberships
        {
            /// <summary>
            /// Gets <see cref="EqualValueGrouping"/> defined for non-localized <see cref="TimeSpan"/>.
            /// </summary>
            public static DataField.EqualValueGrouping<TimeSpan?> EqualValue
            {
                get
                {
                    return new EqualValueGrouping() { Name = Resources.TimeSpanEqualValueGrouping };
                }
            }

            /// <summary>
            /// Gets <see cref="TimeSpanDataField.FixedSizeIntervalGrouping"/> defined for non-localized TimeSpan.
            /// </summary>
            public static TimeSpanDataField.FixedSizeIntervalGrouping FixedSizeInterval
            {
                get
                {
                    // The default interval is one second. For example, values of 0.4 s and 1.2 s
                    // then fall into different buckets.
                    return new FixedSizeIntervalGrouping() { Size = new TimeSpan(0, 0, 1), Name = Resources.FixedSizeIntervalGrouping };
                }
            }

            /// <summary>
            /// Gets <see cref="TimeSpanDataField.VariableSizeIntervalGrouping"/> defined for non-localized TimeSpan.
            /// </summary>
            public static TimeSpanDataField.VariableSizeIntervalGrouping VariableSizeInterval
            {
                get
                {
                    return new VariableSizeIntervalGrouping() { Name = Resources.VariableSizeIntervalGrouping };
                }
            }

            /// <summary>
            /// Gets <see cref="ConstantGrouping"/> defined for non-localized <see cref="TimeSpan"/>.
            /// </summary>
            public static DataField.ConstantGrouping<TimeSpan?> Constant
            {
                get
                {
                    return new ConstantGrouping() { Name = Resources.ConstantIntervalGrouping };
                }
            }
        }

        internal class EqualValueGrouping : DataField.EqualValueGrouping<TimeSpan?>
        {
        }

        internal class ConstantGrouping : DataField.ConstantGrouping<TimeSpan?>
        {
        }

        /// <summary>
        /// Specifies precision with which current <see cref="TimeSpan"/> value should be computed.
        /// </summary>
        public enum TimeSpanPrecision
        {
            /// <summary>
            /// Millisecond precision is used.
            /// </summary>
            Millisecond,

            /// <summary>
            /// Second precision is used.
            /// </summary>
            Second,

            /// <summary>
            /// Minute precision is used.
            /// </summary>
            Minute,

            /// <summary>
            /// Hour precision is used.
            /// </summary>
            Hour,

            /// <summary>
            /// Day precision is used.
            /// </summary>
            Day,
        }

        /// <summary>
        /// Represents fixed size interval based grouping algorithm that groups <see cref="TimeSpan"/> values.
        /// </summary>
        ///     
        /// <example>
        ///         <code>
        ///             this.dataField.GroupMembership = new TimeSpanDataField.FixedSizeIntervalGrouping() { Size = TimeSpan.FromMinutes(10) };
        ///         </code>
        /// </example>
        public class FixedSizeIntervalGrouping : DataField.FixedSizeIntervalGrouping<TimeSpan, TimeSpan>, IPropertyManagerContainer
        {
            /// <summary>
            /// A single property, matched by FixedSizeIntervalIndexes.DisplayFormatIndex = 0.
            /// </summary>
            static readonly string[] propertyNames = new string[] { "DisplayFormat" };
            string displayFormat;
            PropertyManager manager = new PropertyManager(propertyNames, new int[0]);

            /// <summary>
            /// Returns null because this grouping has no nested managers.
            /// </summary>
            PropertyManager.ContainerCollection BuildManagerContainers()
            {
                return null;
            }

            /// <summary>
            /// Method is expected to re-wire all nested property managers according to new placement.
            /// </summary>
            /// 
            /// <param name="savedPropertyManagers">
            ///     Stream of saved property managers.
            /// </param>
            /// 
            /// <param name="level">
            ///     Depth level of this property manager instance in nested hierarchy.
            /// </param>
            /// 
            /// <param name="index">
            ///     Index of this property manager instance at the given depth level.
            /// </param>
            /// 
            /// <param name="isAnyPropertySet">
            ///     Should return true if any property is set in this container (including nested property managers). 
            ///     <list type="bullet">
            ///         <item>True if property <see cref="DisplayFormat"/> is set;</item>
            ///         <item>False otherwise.</item>
            ///     </list>
            /// </param>
            /// 
            /// <param name="isAnyPropertyDirty">
            ///     Should return true if any property is dirty in this container (including nested property managers). 
            ///     <list type="bullet">
            ///         <item>True if property <see cref="DisplayFormat"/> is dirty;</item>
            ///         <item>False otherwise.</item>
            ///     </list>
            /// </param>
            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index,
                bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                // Own state at (level, index) and base state at level + 1 slot 0;
                // RestorePropertyManagers reads them in the same order.
                manager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

                // Combines this grouping's DisplayFormat state into the flags the base already
                // set, so a set or dirty format is reported to the parent.
                isAnyPropertySet |= this.manager.IsAnySet;
                isAnyPropertyDirty |= this.manager.IsAnyDirty;
            }

            /// <summary>
            /// Method is expected to restore state of nested property managers from a given stream.
            /// </summary>
            /// 
            /// <param name="savedPropertyManagers">
            ///     Stream of saved property managers.
            /// </param>
            /// 
            /// <param name="level">
            ///     Depth level of this property manager instance in nested hierarchy.
            /// </param>
            /// 
            /// <param name="index">
            ///     Index of this property manager instance at the given depth level.
            /// </param>
            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.manager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
            }

            /// <summary>
            /// Marks all properties as non-dirty.
            /// </summary>
            protected override void ResetDirty()
            {
                base.ResetDirty();
                this.manager.ResetDirty();
            }

            /// <summary>
            /// Marks all properties as dirty.
            /// </summary>
            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                this.manager.MakeSetDirty();
            }

            /// <summary>
            /// When overridden in a derived class, allows the class to persist its state into a provided <see cref="IPersistWriter"/> instance.
            /// </summary>
            /// 
            /// <param name="writer">
            /// An <see cref="IPersistWriter"/> used to store the object's persistent state.
            /// </param>
            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                base.Save(writer);
                this.manager.Save(writer);

                if (this.manager.ShouldSerialize(writer, FixedSizeIntervalIndexes.DisplayFormatIndex))
                {
                    writer.Write("DisplayFormat", this.displayFormat);
                }
            }

            /// <summary>
            /// When overridden in a derived class, allows the class to read its state from a provided <see cref="IPersistReader"/> instance.
            /// </summary>
            /// 
            /// <param name="reader">
            /// An <see cref="IPersistReader"/> to be used to read the object's persistent state.
            /// </param>
            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);
                this.manager.Load(reader);
                // Same rule as in the parent field: unless the reader applies properties on top of
                // the current state, a missing DisplayFormat is reset.
                bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;

                bool isSetDisplayFormat = false;
                if (this.manager.ShouldSerialize(reader, FixedSizeIntervalIndexes.DisplayFormatIndex))
                {
                    string displayFormatValue = null;
                    isSetDisplayFormat = reader.Read("DisplayFormat", ref displayFormatValue);

                    if (isSetDisplayFormat)
                    {
                        this.displayFormat = this.manager.Set(displayFormatValue, FixedSizeIntervalIndexes.DisplayFormatIndex);
                    }
                }

                if (resetMissing && !isSetDisplayFormat)
                {
                    ResetDisplayFormat();
                }
            }

            bool ShouldSerializeDisplayFormat()
            {
                return this.manager.IsSet(FixedSizeIntervalIndexes.DisplayFormatIndex);
            }

            /// <summary>
            /// Resets <see cref="DisplayFormat"/> property to its default value.
            /// </summary>
            [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            public void ResetDisplayFormat()
            {
                // Resets to null; the getter then falls back to the owning field's Format.
                this.displayFormat = this.manager.Reset<string>(FixedSizeIntervalIndexes.DisplayFormatIndex, null);
            }

            /// <summary>
            ///     Gets the minimum <see cref="TimeSpan"/> value handled by this grouping.
            /// </summary>
            protected sealed override TimeSpan MinValue
            {
                get
                {
                    return TimeSpan.MinValue;
                }
            }

            /// <summary>
            ///     Gets the maximum <see cref="TimeSpan"/> value handled by this grouping.
            /// </summary>
            protected sealed override TimeSpan MaxValue
            {
                get
                {
                    return TimeSpan.MaxValue;
                }

            }

            /// <summary>
            /// Gets or sets custom format that is used to render leaf values.
            /// </summary>
            public string DisplayFormat
            {
                get
                {
                    // Copies the field's Format on first use when no format is set; the loop runs
                    // at most once and works like an if, and the copied value stays cached without
                    // being marked as set, so later changes to the field's Format are not seen.
                    while (string.IsNullOrEmpty(this.displayFormat))
                    {
                        this.displayFormat = this.DataField.Format;
                        break;
                    }
                    return this.displayFormat;
                }

                set
                {
                    this.displayFormat = this.manager.Set(value, FixedSizeIntervalIndexes.DisplayFormatIndex);
                }
            }

            /// <summary>
            /// Gets operand (represented as <see cref="NumericLeaf"/> instance) of the minimal value for this <see cref="GroupMembership">group membership</see>.
            /// </summary>
            protected override IOperand<double> OriginNumericOperandProtected
            {
                get
                {
                    NumericLeaf result = new NumericLeaf();

                    // Intervals are computed in ticks (100 ns). For example, an origin of 1 s is
                    // 10,000,000.
                    result.Value = (double)Origin.Ticks;
                    return result;
                }
            }

            /// <summary>
            /// Gets operand (represented as <see cref="NumericLeaf"/> instance) of the interval size for this <see cref="GroupMembership">group membership</see>.
            /// </summary>
            protected override IOperand<double> SizeNumeric
            {
                get
                {
                    NumericLeaf result = new NumericLeaf();

                    // The default size of 1 s becomes 10,000,000 ticks.
                    result.Value = (double)Size.Ticks;
                    return result;
                }
            }

            /// <summary>
            /// Converts specified <see cref="TimeSpan"/> value to numeric type to be processed in generic Expression framework.
            /// </summary>
            ///     
            /// <param name="value">
            /// Value to convert.
            /// </param>
            /// 
            /// <returns>
            /// Numeric value that is a result of conversion of the passed in <see cref="TimeSpan"/> value.
            /// </returns>
            protected override double ToNumeric(TimeSpan value)
            {
                return value.Ticks;
            }

            /// <summary>
            /// Converts specified <see cref="TimeSpan"/> interval size to numeric type to be processed in generic Expression framework.
            /// </summary>
            ///     
            /// <param name="value">
            /// Interval size to convert.
            /// </param>
            /// 
            /// <returns>
            /// Numeric value that is a result of conversion of the passed in <see cref="TimeSpan"/> size.
            /// </returns>
            protected override double ToNumericSize(TimeSpan value)
            {
                return value.Ticks;
            }

            /// <summary>
            /// Converts numeric value that is a result of computation in generic Expression framework to <see cref="TimeSpan"/>> value.
            /// </summary>
            ///     
            /// <param name="value">
            /// Numeric value that is a result of computation in generic Expression framework.
            /// </param>
            /// 
            /// <returns>
            /// <see cref="TimeSpan"/> value.
            /// </returns>
            protected override TimeSpan FromNumeric(double value)
            {
                // Truncates toward zero; a double outside the long range gives an undefined value
                // when cast in an unchecked context.
                return new TimeSpan((long)value);
            }


            /// <summary>
            /// Converts specified <see cref="TimeSpan"/> operand to numeric operand to be processed in generic Expression framework.
            /// </summary>
            ///     
            /// <param name="operand">
            /// <see cref="TimeSpan"/> operand to be converted.
            /// </param>
            /// 
            /// <returns>
            /// Numeric operand that is a result of conversion of the passed in <see cref="TimeSpan"/> operand.
            /// </returns>
            protected override IOperand<double> TOperandToNumeric(IOperand<TimeSpan> operand)
            {
                // A null TimeSpan operand becomes a null numeric value instead of a tick count, so
                // missing values stay missing through the grouping expression.
                return new NumericCondition()
                {
                    TestCondition = new TimeSpanIsNull() { Operand = operand },                
                    TrueExpression = new NumericLeaf() { Value = null },
                    FalseExpression = new TimeSpanTicks() { Operand = operand }
                };
            }

            /// <summary>
            ///     When overridden in a derived class returns control used to edit all parameters of the <see cref="GroupMembership"/>.
            /// </summary>
            /// 
            /// <returns>
            ///     Input control capable of modifying all parameters of <see cref="GroupMembership"/>.
            /// </returns>
            protected override Control GetInputControlsInternal()
            {
                return new FixedSizeIntervalMembershipControl2() { GroupMembership = this };
            }

            static class FixedSizeIntervalIndexes
            {
                /// <summary>
                /// Must match the position of "DisplayFormat" in propertyNames.
                /// </summary>
                public const int DisplayFormatIndex = 0;
            }
        }
        #endregion
        #region VariableSizeIntervalGrouping
        /// <summary>
        /// Represents variable size interval based grouping algorithm that groups <see cref="TimeSpan"/> values.
        /// </summary>
        public class VariableSizeIntervalGrouping : DataField.VariableSizeIntervalGrouping<TimeSpan, TimeSpan>, IPropertyManagerContainer
        {
            static readonly string[] propertyNames = new string[] { "DisplayFormat" };
            string displayFormat;
            PropertyManager manager = new PropertyManager(propertyNames, new int[0]);

            /// <summary>
            /// Returns null because this grouping has no nested managers.
            /// </summary>
            PropertyManager.ContainerCollection BuildManagerContainers()
            {
                return null;
            }

            /// <summary>
            /// Method is expected to re-wire all nested property managers according to new placement.
            /// </summary>
            /// 
            /// <param name="savedPropertyManagers">
            ///     Stream of saved property managers.
            /// </param>
            /// 
            /// <param name="level">
            ///     Depth level of this property manager instance in nested hierarchy.
            /// </param>
            /// 
            /// <param name="index">
            ///     Index of this property manager instance at the given depth level.
            /// </param>
            /// 
            /// <param name="isAnyPropertySet">
            ///     Should return true if any property is set in this container (including nested property managers). 
            ///     <list type="bullet">
            ///         <item>True if property <see cref="DisplayFormat"/> is set;</item>
            ///         <item>False otherwise.</item>
            ///     </list>
            /// </param>
            /// 
            /// <param name="isAnyPropertyDirty">
            ///     Should return true if any property is dirty in this container (including nested property managers). 
            ///     <list type="bullet">
            ///         <item>True if property <see cref="DisplayFormat"/> is dirty;</item>
            ///         <item>False otherwise.</item>
            ///     </list>
            /// </param>
            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index,
                bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                // Same layout as in the fixed-size grouping: own state at (level, index), base at
                // level + 1 slot 0.
                manager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

                isAnyPropertySet |= this.manager.IsAnySet;
                isAnyPropertyDirty |= this.manager.IsAnyDirty;
            }

            /// <summary>
            /// Method is expected to restore state of nested property managers from a given stream.
            /// </summary>
            /// 
            /// <param name="savedPropertyManagers">
            ///     Stream of saved property managers.
            /// </param>
            /// 
            /// <param name="level">
            ///     Depth level of this property manager instance in nested hierarchy.
            /// </param>
            /// 
            /// <param name="index">
            ///     Index of this property manager instance at the given depth level.
            /// </param>
            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.manager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
            }

            /// <summary>
            /// Marks all properties as non-dirty.
            /// </summary>
            protected override void ResetDirty()
            {
                base.ResetDirty();
                this.manager.ResetDirty();
            }

            /// <summary>
            /// Marks all properties as dirty.
            /// </summary>
            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                this.manager.MakeSetDirty();
            }

            /// <summary>
            /// When overridden in a derived class, allows the class to persist its state into a provided <see cref="IPersistWriter"/> instance.
            /// </summary>
            /// 
            /// <param name="writer">
            /// An <see cref="IPersistWriter"/> used to store the object's persistent state.
            /// </param>
            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                base.Save(writer);
                this.manager.Save(writer);

                if (this.manager.ShouldSerialize(writer, VariableSizeIntervalIndexes.DisplayFormatIndex))
                {
                    writer.Write("DisplayFormat", this.displayFormat);
                }
            }

            /// <summary>
            /// When overridden in a derived class, allows the class to read its state from a provided <see cref="IPersistReader"/> instance.
            /// </summary>
            /// 
            /// <param name="reader">
            /// An <see cref="IPersistReader"/> to be used to read the object's persistent state.
            /// </param>
            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);
                this.manager.Load(reader);
                // Unless the reader applies properties on top of the current state, a missing
                // DisplayFormat is reset.
                bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;

                bool isSetDisplayFormat = false;
                if (this.manager.ShouldSerialize(reader, VariableSizeIntervalIndexes.DisplayFormatIndex))
                {
                    string displayFormatValue = null;
                    isSetDisplayFormat = reader.Read("DisplayFormat", ref displayFormatValue);

                    if (isSetDisplayFormat)
                    {
                        this.displayFormat = this.manager.Set(displayFormatValue, VariableSizeIntervalIndexes.DisplayFormatIndex);
                    }
                }

                if (resetMissing && !isSetDisplayFormat)
                {
                    ResetDisplayFormat();
                }
            }

            bool ShouldSerializeDisplayFormat()
            {
                return this.manager.IsSet(VariableSizeIntervalIndexes.DisplayFormatIndex);
            }

            /// <summary>
            /// Resets <see cref="DisplayFormat"/> property to its default value.
            /// </summary>
            [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
            public void ResetDisplayFormat()
            {
                this.displayFormat = this.manager.Reset<string>(VariableSizeIntervalIndexes.DisplayFormatIndex, null);
            }

            /// <summary>
            /// Gets or sets custom format that is used to render leaf values.
            /// </summary>
            public string DisplayFormat
            {
                get
                {
                    // Copies the field's Format on first use, as in the fixed-size grouping; the
                    // cached copy is not marked as set.
                    while (string.IsNullOrEmpty(this.displayFormat))
                    {
                        this.displayFormat = this.DataField.Format;
                        break;
                    }
                    return this.displayFormat;
                }

                set
                {
                    this.displayFormat = this.manager.Set(value, VariableSizeIntervalIndexes.DisplayFormatIndex);
                }
            }

            /// <summary>
            /// Gets operand of the minimal value (in ticks) for this <see cref="GroupMembership">group membership</see>.
            /// </summary>
            protected override IOperand<double> OriginNumericOperandProtected
            {
                get
                {
                    // The cast assumes Origin is a TimeSpanLeaf; any other operand type throws
                    // InvalidCastException.
                    return new TimeSpanTicks((TimeSpanLeaf)Origin);
                }
            }

            /// <summary>
            /// Converts specified <see cref="TimeSpan"/> value to numeric type to be processed in generic Expression framework.
            /// </summary>
            ///     
            /// <param name="value">
            /// Value to convert.
            /// </param>
            /// 
            /// <returns>
            /// Numeric value that is a result of conversion of the passed in <see cref="TimeSpan"/> value.
            /// </returns>
            protected override double ToNumeric(TimeSpan value)
            {
                return value.Ticks;
            }

            /// <summary>
            /// Converts specified <see cref="TimeSpan"/> interval size to a numeric value.
            /// </summary>
            ///     
            /// <param name="value">
            /// Size to convert.
            /// </param>
            /// 
            /// <returns>
            /// Numeric value that is a result of conversion of the passed in <see cref="TimeSpan"/> size.
            /// </returns>
            internal override double ConvertSizeToDouble(TimeSpan value)
            {
                // Interval sizes are measured in ticks, the same unit as ToNumeric, so values and
                // boundaries can be compared directly.
                return value.Ticks;
            }


            /// <summary>
            /// Converts numeric value that is a result of computation in generic Expression framework to <see cref="TimeSpan"/> value.
            /// </summary>
            ///     
            /// <param name="value">
            /// Numeric value that is a result of computation in generic Expression framework.
            /// </param>
            /// 
            /// <returns>
            /// <see cref="TimeSpan"/> value.
            /// </returns>
            protected override TimeSpan FromNumeric(double value)
            {
                return new TimeSpan((long)value);
            }

            /// <summary>
            /// Converts specified <see cref="TimeSpan"/> operand to numeric operand to be processed in generic Expression framework.
            /// </summary>
            ///     
            /// <param name="operand">
            /// <see cref="TimeSpan"/> operand to be converted.
            /// </param>
            /// 
            /// <returns>
            /// Numeric operand that is a result of conversion of the passed in <see cref="TimeSpan"/> operand.
            /// </returns>
            protected override IOperand<double> TOperandToNumeric(IOperand<TimeSpan> operand)
            {
                // Unlike the fixed-size grouping, this conversion has no null check.
                return new TimeSpanTicks(operand);
            }

            /// <summary>
            /// Gets the minimum <see cref="TimeSpan"/> value handled by this grouping.
            /// </summary>
            protected override TimeSpan MinValue
            {
                get
                {
                    return TimeSpan.MinValue;
                }
            }

            /// <summary>
            /// Gets the maximum <see cref="TimeSpan"/> value handled by this grouping.
            /// </summary>
            protected override TimeSpan MaxValue
            {
                get
                {
                    return TimeSpan.MaxValue;
                }
            }

            /// <summary>
            ///     When overridden in a derived class returns control used to edit all parameters of the <see cref="GroupMembership"/>.
            /// </summary>
            /// 
            /// <returns>
            ///     Input control capable of modifying all parameters of <see cref="GroupMembership"/>.
            /// </returns>
            protected override Control GetInputControlsInternal()
            {
                VariableSizeIntervalMembershipControl result = new VariableSizeIntervalMembershipControl();

                result.GroupMembership = this;
                return result;
            }

            static class VariableSizeIntervalIndexes
            {
                /// <summary>
                /// Must match the position of "DisplayFormat" in propertyNames.
                /// </summary>
                public const int DisplayFormatIndex = 0;
            }
        }
        #endregion
        #region AggregationMethods
        /// <summary>
        /// Represents various aggregation properties defined fot <see cref="TimeSpanDataField"/>.
        /// </summary>
        ///
        /// <example>
        /// This sample demonstrates a way of setting <see cref="IAggregationMethod"/>.
        /// <code>
        ///     this.dataField.AggregationMethod = TimeSpanDataField.AggregationMethods.Max;
        /// </code>
        /// </example>
        public static class AggregationMethods
        {
            /// <summary>
            /// Gets aggregation method that calculates maximum of all member values.
            /// </summary>
            public static IAggregationMethod<TimeSpan?> Max
            {
                get
                {
                    // New instance on every read, so replacing one field's method never affects
                    // another field.
                    return new MaxAggregationMethod();
                }
            }

            /// <summary>
            /// Gets aggregation method that calculates minimum of all member values.
            /// </summary>
            public static IAggregationMethod<TimeSpan?> Min
            {
                get
                {
                    return new MinAggregationMethod();
                }
            }

            /// <summary>
            /// Gets aggregation method that simply returns first value from group.
            /// </summary>
            public static IAggregationMethod<TimeSpan?> First
            {
                get
                {
                    return new FirstAggregationMethod<TimeSpan?>();
                }
            }

            /// <summary>
            /// Gets aggregation method that simply returns last value from group.
            /// </summary>
            public static IAggregationMethod<TimeSpan?> Last
            {
                get
                {
                    return new LastAggregationMethod<TimeSpan?>();
                }
            }
        }

        class MaxAggregationMethod : IAggregationMethod<TimeSpan?>
        {
            #region IAggregationMethod<TimeSpan> Members

            string IAggregationMethod.DisplayName
            {
                get
                {
                    return Resources.MaxAggregationMethodName;
                }
            }

            string IAggregationMethod.Key
            {
                get
                {
                    return "Max";
                }
            }


            public TimeSpan? Aggregate(TimeSpan? value1, TimeSpan? value2, int secondCount, bool firstIsNull)
            {
                // Both values are present here, so GetValueOrDefault returns the real values; the
                // loop returns on its first pass and works like an if.
                while (value1 != null && value2 != null)
                {
                    // On a tie value2 is returned; for equal TimeSpans the result is the same
                    // either way.
                    return value1.GetValueOrDefault() > value2.GetValueOrDefault() ? value1 : value2;
                }

                // A null input is ignored and the other value is returned; the result is null only
                // when both inputs are null.
                if (value1 == null)
                    return value2;

                return value1;
            }

            public NumericConverter GetNumericConverter(Type type)
            {
                // Returns null; this method offers no numeric converter.
                return null;
            }

            #endregion
        }

        class MinAggregationMethod : IAggregationMethod<TimeSpan?>
        {
            #region IAggregationMethod<TimeSpan> Members

            string IAggregationMethod.DisplayName
            {
                get
                {
                    return Resources.MinAggregationMethodName;
                }
            }

            string IAggregationMethod.Key
            {
                get
                {
                    return "Min";
                }
            }

            public TimeSpan? Aggregate(TimeSpan? value1, TimeSpan? value2, int secondCount, bool firstIsNull)
            {
                // Both values are present here; the loop returns on its first pass and works like
                // an if.
                while (value1 != null && value2 != null)
                {
                    return value1.GetValueOrDefault() < value2.GetValueOrDefault() ? value1 : value2;
                }

                // A null input is ignored; the result is null only when both inputs are null.
                if (value1 == null)
                    return value2;

                return value1;
            }

            public NumericConverter GetNumericConverter(Type type)
            {
                return null;
            }

            #endregion
        }
        #endregion

        static class PropertyIndexes
        {
            /// <summary>
            /// These constants are positions in propertyNames and must stay in step with that
            /// array: 0 AggregationMethod, 1 GroupMembership, 2 Precision.
            /// </summary>
            public const int AggregationMethodIndex = 0;
            public const int GroupMembershipIndex = 1;
            public const int PrecisionIndex = 2;
        }
    }
}
