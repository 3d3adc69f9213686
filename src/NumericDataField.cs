/*
 * Describes a numeric column for a grouping and aggregation component. It picks a display
 * precision and format from the column's type, offers six comparison filter editors, and supplies
 * numeric aggregation methods and group memberships. Raw column values become double? through a
 * lazily built NumericConverter (Undecorate) for grouping and aggregating, and aggregate results
 * are converted back to the column's type the same way. Four properties (aggregation method, group
 * membership, money flag, precision) are tracked by a PropertyManager under the PropertyIndices
 * constants. That manager drives persistence in Save and Load and the binary snapshots of nested
 * property state. Changing Type discards the cached converter and group membership, and re-derives
 * precision unless precision was set explicitly.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;
using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

namespace SysaVo.WinForms.Data
{
    /// <summary>
    /// Works on double? internally whatever the column's CLR type is; SupportsDataType lists the
    /// type codes it accepts.
    /// </summary>
    public class NumericDataField : 
        DataField,
        IPropertyManagerContainer
    {
        /// <summary>
        /// Names of the persisted properties. Each name's position matches its constant in
        /// PropertyIndices (AggregationMethod 0, GroupMembership 1, IsMoney 2, Precision 3), so the
        /// two lists must change together.
        /// </summary>
        private static readonly string[] _persistProperties = new string[]
        {
            nameof(AggregationMethod),
            nameof(GroupMembership),
            nameof(IsMoney),
            nameof(Precision),
        };

        /// <summary>
        /// Each of the four property setters, the Reset methods, Save and Load go through this
        /// manager by index, and the ShouldSerialize methods ask it whether a property was set
        /// explicitly.
        /// </summary>
        private PropertyManager _propertyManager = new PropertyManager(_persistProperties, new int[0]);

        /// <summary>
        /// Cache filled on the first read of Converter; cleared when Type changes and replaced
        /// whenever PropertyDescriptors is assigned.
        /// </summary>
        private NumericConverter converter;

        /// <summary>
        /// Decimal places used by DefaultFormat; derived from Type by UpdatePrecision until
        /// Precision is set explicitly.
        /// </summary>
        private int precision;

        private bool isMoney;

        /// <summary>
        /// Null until the first read of AggregationMethod, which falls back to Min, or until the
        /// property is set or loaded.
        /// </summary>
        private IAggregationMethod<double?> aggregationMethod;

        /// <summary>
        /// Null until the first read of GroupMembership, which picks a default by Type; a Type
        /// change and ResetGroupMembership return it to null.
        /// </summary>
        private IGroupMembership<double?> groupMembership;

        /// <summary>
        /// Does not call UpdatePrecision itself, so precision is derived only if the Type setter
        /// sees a change from the base's current type.
        /// </summary>
        public NumericDataField()
        {
            Type = typeof(double);
        }

        /// <summary>
        /// Calls UpdatePrecision explicitly, so precision is derived even when the setter found the
        /// type unchanged and skipped its own update.
        /// </summary>
        public NumericDataField(Type type)
        {
            Type = type;

            UpdatePrecision();
        }

        /// <summary>
        /// Only comparison editors are offered. Each EditorFactories property builds a new editor
        /// on every read, so this list never shares instances with earlier calls.
        /// </summary>
        protected override IFilteringConditionEditorFactory[] GetDefaultConditionEditorList()
        {
            return new IFilteringConditionEditorFactory[]
            {
                EditorFactories.Equal,
                EditorFactories.NotEqual,
                EditorFactories.GreaterThan,
                EditorFactories.GreaterThanEqual,
                EditorFactories.LessThan,
                EditorFactories.LessThanEqual
            };
        }

        /// <summary>
        /// Attaches handlers that keep a NumericUpDown showing exactly the decimals of its value
        /// and that undo text which is not a number in the given culture. The range is first
        /// widened to the full int range, replacing the control's default range of 0 to 100.
        /// </summary>
        internal static void BindNumericUpDown(NumericUpDown numericUpDown, CultureInfo culture)
        {
            numericUpDown.Minimum = int.MinValue;
            numericUpDown.Maximum = int.MaxValue;

            // Shows as many decimal places as the culture text has after the separator. For
            // example, 12.345 formats as "12.345" in the invariant culture, the separator sits at
            // index 2, so DecimalPlaces becomes 6 - 2 - 1 = 3; a whole value has no separator and
            // gets 0.
            numericUpDown.ValueChanged += delegate
            {
                string text = numericUpDown.Value.ToString(culture);
                string separator = culture.NumberFormat.NumberDecimalSeparator;
                int separatorIndex = text.IndexOf(separator);

                if (separatorIndex != -1)
                {
                    numericUpDown.DecimalPlaces = text.Length - separatorIndex - 1;
                    return;
                }

                numericUpDown.DecimalPlaces = 0;
            };

            // NumberStyles.Number accepts surrounding whitespace, a sign, thousands separators and
            // a decimal point. Text that fails to parse is replaced by the current Value formatted
            // in the same culture.
            numericUpDown.TextChanged += delegate
            {
                double parsed;

                if (!double.TryParse(numericUpDown.Text, NumberStyles.Number, culture, out parsed))
                {
                    numericUpDown.Text = numericUpDown.Value.ToString(culture);
                }
            };
        }

        #region Persistence

        /// <summary>
        /// Runs at the end of Load; the reader argument is not used. A loaded or kept membership is
        /// initialized with Undecorate and this field, the same pairing the GroupMembership getter
        /// and setter apply. A null one is left for the getter to create.
        /// </summary>
        private void CheckIntervalGroupMembershipList(IPersistReader reader)
        {
            if (groupMembership != null)
            {
                groupMembership.Initialize(Undecorate, this);
            }
        }

        protected override bool DefaultIsMeasure => true;
        #endregion

        /// <summary>
        /// Setting the same type does nothing. Otherwise the group membership, converter and
        /// derived precision all depend on the type, so each is refreshed.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", 
            MessageId = "double", 
            Justification = "'float' is not acceptable for FxCop as it is a VB Keyword." +
                "'Float' is not acceptable as well.")]
        public override Type Type
        {
            get { return base.Type; }
            set
            {
                if (base.Type != value)
                {
                    base.Type = value;

                    // The old membership was chosen and initialized for the previous type.
                    // Returning it to null lets the GroupMembership getter choose
                    // FixedSizeInterval or EqualValue for the new type.
                    ResetGroupMembership();

                    // The cached converter was built by NumericConverter.FromType for the old
                    // type; clearing it makes the next Converter read rebuild it.
                    converter = null;

                    UpdatePrecision();
                }
            }
        }

        /// <summary>
        /// Leaves precision alone once Precision was set explicitly. Otherwise Boolean and integral
        /// types give 0, and Single, Double and Decimal give 2, so an int field formats as "F0" and
        /// a double field as "F2". Type codes outside both groups keep the current value.
        /// </summary>
        private void UpdatePrecision()
        {
            if (_propertyManager.IsSet(PropertyIndices.PrecisionIndex))
            {
                return;
            }

            switch (Type.GetTypeCode(RemoveNullableDecorator(Type)))
            {
                case TypeCode.Boolean:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    precision = 0;
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    precision = 2;
                    break;
            }
        }

        /// <summary>
        /// Built from Type on the first read and reused after that; Type changes and
        /// PropertyDescriptors assignments replace the cached value.
        /// </summary>
        protected NumericConverter Converter
        {
            get
            {
                if (converter == null)
                {
                    converter = NumericConverter.FromType(Type);
                }

                return converter;
            }
        }

        /// <summary>
        /// Conversion function handed to group memberships and to Aggregate. It uses the invariant
        /// culture whatever the UI culture is.
        /// </summary>
        private double? Undecorate(object value)
        {
            return Converter.ConvertToDouble(value, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Builds a constant operand and rejects null up front. Any failure of Convert.ChangeType
        /// (bad format, overflow, non-convertible type) is rethrown as an ArgumentException with
        /// the original as inner exception. Convert.ChangeType parses strings with the current
        /// culture and turns true into 1.0.
        /// </summary>
        protected internal override ILeafOperand CreateLeafOperand(object value)
        {
            if (value == null)
            {
                throw new ArgumentException("value cannot be null", nameof(value));
            }    

            NumericLeaf leaf = new NumericLeaf();

            try
            {
                leaf.Value = (double)Convert.ChangeType(value, typeof(double));
            }
            catch (Exception e)
            {
                throw new ArgumentException(
                    String.Format("value='{0}' cannot be converted to double", value),
                    nameof(value),
                    e);
            }
        
            return leaf;
        }

        /// <summary>
        /// Unlike the overload above, the leaf refers to this field itself instead of a constant
        /// value.
        /// </summary>
        protected internal override ILeafOperand CreateLeafOperand()
        {
            NumericLeaf leaf = new NumericLeaf();

            leaf.Value = this;

            return leaf;
        }

        /// <summary>
        /// Gives the base class the same lazily built converter, including any custom converter
        /// installed by PropertyDescriptors.
        /// </summary>
        protected override NumericConverter DoubleConverterInternal
        {
            get { return Converter; }
        }

        /// <summary>
        /// For example, IsMoney true with precision 2 gives "C2" (currency), and IsMoney false with
        /// precision 0 gives "F0" (fixed point). The digit count is formatted with the invariant
        /// culture.
        /// </summary>
        public override string DefaultFormat
        {
            get 
            {
                return 
                    (IsMoney ? "C" : "F") +
                    precision.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Accepts the same type codes UpdatePrecision handles, Boolean included; String, Char,
        /// DateTime and every other code return false.
        /// </summary>
        public static bool SupportsDataType(Type type)
        {
            switch ((Type.GetTypeCode(RemoveNullableDecorator(type))))
            {
                case TypeCode.Boolean:
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Setting records the index as set, so later Type changes no longer re-derive precision;
        /// ResetPrecision undoes that. InvalidateData runs on every set, even when the value is
        /// unchanged.
        /// </summary>
        [NotifyParentProperty(true)]
        [DefaultValue(0)]
        [XmlDescription("NumericDataField.Precision")]
        public int Precision
        {
            get { return precision; }
            set
            {
                precision = _propertyManager.Set(value, PropertyIndices.PrecisionIndex);

                InvalidateData();
            }
        }

        /// <summary>
        /// Switches DefaultFormat between currency "C" and fixed point "F". Like Precision, every
        /// set marks the property as set and invalidates data.
        /// </summary>
        [DefaultValue(false)]
        [XmlDescription("NumericDataField.IsMoney")]
        [NotifyParentProperty(true)]
        public bool IsMoney
        {
            get { return isMoney; }
            set
            {
                isMoney = _propertyManager.Set(value, PropertyIndices.IsMoneyIndex);

                InvalidateData();
            }
        }

        #region IPropertyManagerContainer Members

        /// <summary>
        /// Built afresh on each read with a single entry: the group membership at
        /// GroupMembershipIndex. That entry is null when the membership does not implement
        /// IPropertyManagerContainer.
        /// </summary>
        private PropertyManager.ContainerCollection ContainerTable
        {
            get
            {
                PropertyManager.ContainerCollection containerTable = new PropertyManager.ContainerCollection(1);

                containerTable.Add(groupMembership as IPropertyManagerContainer, PropertyIndices.GroupMembershipIndex);

                return containerTable;
            }
        }

        /// <summary>
        /// Writes this manager's state at (level, index), then the base's at level + 1 slot 0, then
        /// the nested containers at level + 1 from slot 1. RestorePropertyManagers reads the same
        /// layout in the same order.
        /// </summary>
        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            _propertyManager.SaveState(savedPropertyManagers, level, index);

            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

            ContainerTable.ResolveNestedProperties(
                ref _propertyManager,
                savedPropertyManagers,
                level + 1,
                1,
                reverseOperations,
                ref isAnyPropertySet,
                ref isAnyPropertyDirty);
        }

        /// <summary>
        /// Mirrors ResolveNestedProperties step for step, so each saved block is restored into the
        /// manager that wrote it.
        /// </summary>
        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            _propertyManager.RestoreFromState(savedPropertyManagers, level, index);

            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);

            ContainerTable.RestorePropertyManagers(
                ref _propertyManager,
                savedPropertyManagers,
                level + 1,
                1,
                reverseOperations);
        }

        /// <summary>
        /// Base first, then the container table, which receives this class's manager by reference.
        /// </summary>
        protected override void ResetDirty()
        {
            base.ResetDirty();

            ContainerTable.ResetDirty(ref _propertyManager);
        }

        /// <summary>
        /// Same order as ResetDirty: base first, then the container table with this class's
        /// manager.
        /// </summary>
        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();

            ContainerTable.MakeSetDirty(ref _propertyManager);
        }

        /// <summary>
        /// Properties are written after the base data and the manager's own state, in index order,
        /// and Load reads them in that same order. Each property is written only where the manager
        /// reports it should be serialized for this writer.
        /// </summary>
        [CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            base.Save(writer);

            _propertyManager.Save(writer);

            if (_propertyManager.ShouldSerialize(writer, PropertyIndices.AggregationMethodIndex))
            {
                // Written from the field, which holds the Min fallback once AggregationMethod has
                // been read without being set.
                writer.WriteObject(nameof(AggregationMethod), aggregationMethod, null);
            }
            if (_propertyManager.ShouldSerialize(writer, PropertyIndices.GroupMembershipIndex))
            {
                writer.WriteObject(nameof(GroupMembership), groupMembership, null);
            }
            if (_propertyManager.ShouldSerialize(writer, PropertyIndices.IsMoneyIndex))
            {
                writer.Write(nameof(IsMoney), isMoney);
            }
            if (_propertyManager.ShouldSerialize(writer, PropertyIndices.PrecisionIndex))
            {
                writer.Write(nameof(Precision), precision);
            }
        }

        /// <summary>
        /// Values read from the stream go through _propertyManager.Set, so they count as explicitly
        /// set afterwards.
        /// </summary>
        [CLSCompliant(false)]
        protected override void Load([SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", MessageId = "0", Justification = "It doesn't need to be disposed")] IPersistReader reader)
        {
            base.Load(reader);

            _propertyManager.Load(reader);

            // When the reader's style lacks the ApplyProperties flag, every property absent from
            // the stream is reset to its default instead of keeping its current value.
            bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;
            bool found = false;

            if (_propertyManager.ShouldSerialize(reader, PropertyIndices.AggregationMethodIndex))
            {
                // The current field is passed as the existing value. The local variable shadows
                // the field, which is why the field is reached through this.
                IAggregationMethod<double?> aggregationMethod = (IAggregationMethod<double?>)reader.ReadObject(nameof(AggregationMethod), this.aggregationMethod, null, out found);

                if (found)
                {
                    this.aggregationMethod = _propertyManager.Set(aggregationMethod, PropertyIndices.AggregationMethodIndex);
                }
            }

            // found is still false when the manager skips the property, so a skipped property is
            // also reset when resetMissing holds.
            if (resetMissing && !found)
            {
                ResetAggregationMethod();
            }

            // Cleared before each block so one property's result cannot carry into the next.
            found = false;

            if (_propertyManager.ShouldSerialize(reader, PropertyIndices.GroupMembershipIndex))
            {
                IGroupMembership<double?> temp = (IGroupMembership<double?>)reader.ReadObject(nameof(GroupMembership), groupMembership, null, out found);

                if (found)
                {
                    groupMembership = _propertyManager.Set(temp, PropertyIndices.GroupMembershipIndex);
                }
            }

            if (resetMissing && !found)
            {
                ResetGroupMembership();
            }

            found = false;

            if (_propertyManager.ShouldSerialize(reader, PropertyIndices.IsMoneyIndex))
            {
                bool isMoney = false;

                found = reader.Read(nameof(IsMoney), ref isMoney);

                if (found)
                {
                    this.isMoney = _propertyManager.Set(isMoney, PropertyIndices.IsMoneyIndex);
                }
            }

            if (resetMissing && !found)
            {
                ResetIsMoney();
            }

            found = false;

            if (_propertyManager.ShouldSerialize(reader, PropertyIndices.PrecisionIndex))
            {
                int precision = 0;

                found = reader.Read(nameof(Precision), ref precision);

                if (found)
                {
                    this.precision = _propertyManager.Set(precision, PropertyIndices.PrecisionIndex);
                }
            }

            if (resetMissing && !found)
            {
                ResetPrecision();
            }

            // Must follow the GroupMembership block, so that a membership read from the stream
            // gets Undecorate and this field.
            CheckIntervalGroupMembershipList(reader);
        }

        #endregion

        #region AggregationMethod

        /// <summary>
        /// ComponentModel finds ShouldSerialize and Reset methods named after a property by
        /// reflection. Here they report and clear the manager's set flag.
        /// </summary>
        private bool ShouldSerializeAggregationMethod()
        {
            return _propertyManager.IsSet(PropertyIndices.AggregationMethodIndex);
        }

        /// <summary>
        /// Back to null, so the next AggregationMethod read falls back to Min.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetAggregationMethod()
        {
            aggregationMethod = _propertyManager.Reset(PropertyIndices.AggregationMethodIndex, (IAggregationMethod<double?>)null);
        }

        /// <summary>
        /// Falls back to Min when nothing was set or loaded. The fallback is assigned to the field
        /// directly, not through _propertyManager.Set, so it is not marked as set.
        /// </summary>
        private IAggregationMethod<double?> ActualAggregationMethodProperty
        {
            get
            {
                if (this.aggregationMethod == null)
                {
                    this.aggregationMethod = AggregationMethods.Min;
                }

                return this.aggregationMethod;
            }
        }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override IAggregationMethod AggregationMethod
        {
            get
            {
                return ActualAggregationMethodProperty;
            }
            // Keeps one list entry per display name: an entry with the same DisplayName is
            // replaced at its own position, otherwise the method is appended. With the default
            // list Sum, Max, Min, Average, First, Last, setting a new Average instance replaces
            // the entry at position 3. The value must be an IAggregationMethod<double?> for the
            // cast to succeed.
            set
            {
                this.aggregationMethod = _propertyManager.Set((IAggregationMethod<double?>)value, PropertyIndices.AggregationMethodIndex);

                for (int n = 0; n < AggregationMethodList.Count; n++)
                {
                    if (this.aggregationMethod.DisplayName ==
                        AggregationMethodList[n].DisplayName)
                    {
                        AggregationMethodList.RemoveAt(n);
                        AggregationMethodList.Insert(n, (IAggregationMethod)this.aggregationMethod);
                        InvalidateData();
                        return;
                    }
                }

                AggregationMethodList.Add((IAggregationMethod)this.aggregationMethod);

                InvalidateData();
            }
        }

        #endregion

        #region GroupMembership

        private bool ShouldSerializeGroupMembership()
        {
            return _propertyManager.IsSet(PropertyIndices.GroupMembershipIndex);
        }

        /// <summary>
        /// Back to null, so the next GroupMembership read picks a default for the current Type
        /// again; the Type setter also calls this.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetGroupMembership()
        {
            groupMembership = _propertyManager.Reset(PropertyIndices.GroupMembershipIndex, (IGroupMembership<double?>)null);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public override IGroupMembership GroupMembership
        {
            // Double and float fields default to fixed-size intervals of size 1.0, and every other
            // type, such as int or decimal, to equal-value grouping. The default is stored in the
            // field directly, so it is not marked as set.
            get
            {
                if (groupMembership == null)
                {
                    if (Type == typeof(double))
                    {
                        groupMembership = GroupMemberships.FixedSizeInterval;
                    }
                    else if (Type == typeof(float))
                    {
                        groupMembership = GroupMemberships.FixedSizeInterval;
                    }
                    else
                    {
                        groupMembership = GroupMemberships.EqualValue;
                    }
                    
                    // Gives the default membership Undecorate and this field, as the setter and
                    // Load do.
                    groupMembership.Initialize(Undecorate, this);
                }

                return groupMembership;
            }
            set
            {
                // Unlike the AggregationMethod setter, the membership is appended to
                // GroupMembershipList on every set, with no replacement by display name.
                groupMembership = _propertyManager.Set<IGroupMembership<double?>>((IGroupMembership<double?>)value, PropertyIndices.GroupMembershipIndex);

                groupMembership.Initialize(Undecorate, this);

                GroupMembershipList.Add((IGroupMembership)groupMembership);

                InvalidateData();
            }
        }

        #endregion

        #region IsMoney

        private bool ShouldSerializeIsMoney()
        {
            return _propertyManager.IsSet(PropertyIndices.IsMoneyIndex);
        }

        /// <summary>
        /// Back to false, so DefaultFormat switches to "F".
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetIsMoney()
        {
            isMoney = _propertyManager.Reset(PropertyIndices.IsMoneyIndex, false);
        }

        #endregion

        #region Precision

        private bool ShouldSerializePrecision()
        {
            return _propertyManager.IsSet(PropertyIndices.PrecisionIndex);
        }

        /// <summary>
        /// After the reset, UpdatePrecision re-derives the type default, for example 2 for a double
        /// field and 0 for an int field.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetPrecision()
        {
            precision = _propertyManager.Reset(PropertyIndices.PrecisionIndex, 0);
            UpdatePrecision();
        }

        #endregion

        #region AggregationMethodList
        /// <summary>
        /// Six methods, each created anew on every read; Min is also the fallback of
        /// ActualAggregationMethodProperty.
        /// </summary>
        protected override IAggregationMethod[] DefaultAggregationMethodList
        {
            get
            {
                return new IAggregationMethod[]
                {
                    AggregationMethods.Sum,
                    AggregationMethods.Max,
                    AggregationMethods.Min,
                    AggregationMethods.Average,
                    AggregationMethods.First,
                    AggregationMethods.Last
                };
            }
        }
        #endregion

        #region GroupMembershipList
        /// <summary>
        /// Four memberships, created anew on every read; EqualValue and FixedSizeInterval are the
        /// defaults the GroupMembership getter picks by type.
        /// </summary>
        protected override IGroupMembership[] DefaultGroupMembershipList
        {
            get
            {
                return new IGroupMembership[]
                {
                    GroupMemberships.Constant,
                    GroupMemberships.EqualValue,
                    GroupMemberships.FixedSizeInterval,
                    GroupMemberships.VariableSizeInterval,
                };
            }
        }
        #endregion

        /// <summary>
        /// The converter is replaced only when the first descriptor is an IDescriptorProvider. An
        /// Average aggregation wraps the current converter in an AverageNumericConverter. Sum, Max
        /// and Min return null, and First and Last are not NumericAggregation; both cases clear the
        /// cache, so the next Converter read rebuilds it from Type.
        /// </summary>
        protected internal override PropertyDescriptor[] PropertyDescriptors
        {
            get { return base.PropertyDescriptors; }
            set
            {
                base.PropertyDescriptors = value;

                if (value != null)
                {
                    if (value.Length > 0 && value[0] is IDescriptorProvider)
                    {
                        NumericAggregation aggregation = ActualAggregationMethodProperty as NumericAggregation;
                        if (aggregation != null)
                        {
                            // Converter is read before the assignment, so the wrapper is built
                            // around whatever converter is cached at that moment, or one built
                            // from Type if none is.
                            converter = aggregation.GetCustomConverter(Converter);
                        }
                        else
                        {
                            converter = null;
                        }
                    }
                }
            }
        }

        protected internal override object AggregateGroup(IDataGroup group)
        {
            // Raw values are converted to double? by Undecorate and aggregated with the method the
            // (overridable) AggregationMethod gives. The result is then converted back to the
            // field's type with the invariant culture.
            double? result = Aggregate<double?>(group, (IAggregationMethod<double?>)AggregationMethod, new ConversionFunction<double?>(Undecorate));

            // Goes through Converter, so an AverageNumericConverter installed by
            // PropertyDescriptors also handles the result.
            return Converter.ConvertFromDouble(result, CultureInfo.InvariantCulture);
        }

        #region Editor Factories

        /// <summary>
        /// Every property returns a new editor, so callers never share editor state.
        /// </summary>
        public static class EditorFactories
        {
            public static ConditionEditorBase Equal
            {
                get
                {
                    return new EqualNumericConditionEditor();
                }
            }

            public static ConditionEditorBase NotEqual
            {
                get
                {
                    return new NotEqualConditionEditor4();
                }
            }

            public static ConditionEditorBase GreaterThan
            {
                get
                {
                    return new GreaterThanConditionEditor3();
                }
            }

            public static ConditionEditorBase GreaterThanEqual
            {
                get
                {
                    return new GreaterThanEqualConditionEditor3();
                }
            }

            public static ConditionEditorBase LessThan
            {
                get
                {
                    return new LessThanConditionEditor3();
                }
            }

            public static ConditionEditorBase LessThanEqual
            {
                get
                {
                    return new LessThanEqualConditionEditor4();
                }
            }
        }
        #endregion

        #region Numeric Aggregation

        /// <summary>
        /// Base for Sum, Max, Min and Average, all of which skip null inputs. GetCustomConverter
        /// returns null unless overridden, and only AverageAggregation overrides it.
        /// </summary>
        private abstract class NumericAggregation : IAggregationMethod<double?>, IAggregationMethod
        {
            /// <summary>
            /// current is the item's value and lastResult the running result; Average treats index
            /// + 1 as the item count when last is true.
            /// </summary>
            public abstract double? Aggregate(double? current, double? lastResult, int index, bool last);

            public abstract string DisplayName
            {
                get;
            }

            public virtual NumericConverter GetCustomConverter(NumericConverter baseConverter)
            {
                return null;
            }

            #region IAggregationMethod Members

            public abstract string Key
            {
                get;
            }
            #endregion
        }

        private sealed class SumAggregation : NumericAggregation
        {
            public override double? Aggregate(double? current, double? lastResult, int index, bool last)
            {
                // Aggregate(null, null) = null
                // Aggregate(1.2, null) = 1.2
                // Aggregate(null, 2.1) = 2.1
                // Aggregate(1.2, 2.1) = 3.3
                if (lastResult == null)
                {
                    return current;
                }
                if (current == null)
                {
                    return lastResult;
                }
                return lastResult + current;
            }

            public override string DisplayName
            {
                get
                {
                    return Resources.SumAggregationMethodName;
                }
            }

            public override string Key
            {
                get 
                { 
                    return "Sum";
                }
            }
        }

        private sealed class MaxAggregation : NumericAggregation
        {
            public override double? Aggregate(double? current, double? lastResult, int index, bool last)
            {
                // Aggregate(null, null) = null
                // Aggregate(1.2, null) = 1.2
                // Aggregate(null, 2.1) = 2.1
                // Aggregate(1.2, 2.1) = 2.1

                if (lastResult == null)
                {
                    return current;
                }
                if (current == null)
                {
                    return lastResult;
                }
                return (current > lastResult) ? current : lastResult;
            }

            public override string DisplayName
            {
                get
                {
                    return Resources.MaxAggregationMethodName;
                }
            }

            public override string Key
            {
                get
                {
                    return "Max";
                }
            }
        }

        private sealed class MinAggregation : NumericAggregation
        {
            public override double? Aggregate(double? current, double? lastResult, int index, bool last)
            {
                // Aggregate(null, null) = null
                // Aggregate(1.2, null) = 1.2
                // Aggregate(null, 2.1) = 2.1
                // Aggregate(1.2, 2.1) = 1.2
                if (lastResult == null)
                {
                    return current;
                }
                if (current == null)
                {
                    return lastResult;
                }
                return (current < lastResult) ? current : lastResult;
            }

            public override string DisplayName
            {
                get
                {
                    return Resources.MinAggregationMethodName;
                }
            }

            public override string Key
            {
                get
                {
                    return "Min";
                }
            }
        }

        private sealed class AverageAggregation : NumericAggregation
        {
            /// <summary>
            /// Keeps a running sum and divides only on the last call. For example, values 2, 4, 6
            /// at indices 0 to 2 give 2, then 6, then (6 + 6) / 3 = 4. The divisor is index + 1,
            /// the count of positions, so a null item still counts in it.
            /// </summary>
            public override double? Aggregate(double? current, double? lastResult, int index, bool last)
            {
                if (lastResult == null)
                {
                    return current;
                }
                if (current == null)
                {
                    if (last)
                    {
                        return new double?(lastResult.Value / (index + 1));
                    }

                    return lastResult;
                }

                // When the final item has a value, it is added before dividing.
                if (last)
                {
                    double? sum = lastResult + current;

                    return new double?(sum.Value / (index + 1));
                }

                return lastResult + current;
            }

            public override string DisplayName
            {
                get
                {
                    return Resources.AverageAggregationMethodName;
                }
            }

            public override string Key
            {
                get
                {
                    return "Average";
                }
            }

            /// <summary>
            /// Results of this method pass through an AverageNumericConverter that wraps the
            /// field's converter; the PropertyDescriptors setter installs it.
            /// </summary>
            public override NumericConverter GetCustomConverter(NumericConverter baseConverter)
            {
                return new AverageNumericConverter(baseConverter);
            }
        }

        /// <summary>
        /// Each property creates a new instance on every read; First and Last come from the generic
        /// DataField implementations closed over double?.
        /// </summary>
        public static class AggregationMethods
        {
            public static IAggregationMethod<double?> Sum
            {
                get 
                {
                    return new SumAggregation();
                }
            }

            public static IAggregationMethod<double?> Max
            {
                get
                { 
                    return new MaxAggregation();
                }
            }

            public static IAggregationMethod<double?> Min
            {
                get 
                {
                    return new MinAggregation();
                }
            }

            public static IAggregationMethod<double?> Average
            {
                get 
                {
                    return new AverageAggregation();
                }
            }

            public static IAggregationMethod<double?> First
            {
                get
                {
                    return new DataField.FirstAggregationMethod<double?>();
                }
            }

            public static IAggregationMethod<double?> Last
            {
                get
                {
                    return new DataField.LastAggregationMethod<double?>();
                }
            }
        }
        #endregion

        #region GroupMemberships

        /// <summary>
        /// Each property returns a newly created, named grouping; FixedSizeInterval starts with an
        /// interval size of 1.0.
        /// </summary>
        public static class GroupMemberships
        {
            public static DataField.EqualValueGrouping<double?> EqualValue
            {
                get
                {
                    EqualValueGrouping group = new EqualValueGrouping();

                    group.Name = Resources.NumericEqualValueGrouping;

                    return group;
                }
            }

            public static NumericDataField.FixedSizeIntervalGrouping FixedSizeInterval
            {
                get
                {
                    FixedSizeIntervalGrouping group = new FixedSizeIntervalGrouping();

                    group.Size = 1.0;

                    group.Name = Resources.FixedSizeIntervalGrouping;

                    return group;
                }
            }

            public static NumericDataField.VariableSizeIntervalGrouping VariableSizeInterval
            {
                get 
                {
                    VariableSizeIntervalGrouping group = new VariableSizeIntervalGrouping();

                    group.Name = Resources.VariableSizeIntervalGrouping;

                    return group;
                }
            }

            public static DataField.ConstantGrouping<double?> Constant
            {
                get
                {
                    ConstantGrouping group = new ConstantGrouping();

                    group.Name = Resources.ConstantIntervalGrouping;

                    return group;
                }
            }
        }

        /// <summary>
        /// Closes the generic equal-value grouping over double? without adding members.
        /// </summary>
        internal class EqualValueGrouping :
            DataField.EqualValueGrouping<double?>
        {
        }

        /// <summary>
        /// Values and sizes are both plain double, so every conversion hook below is the identity
        /// and the bounds span the full double range.
        /// </summary>
        public class FixedSizeIntervalGrouping :
                DataField.FixedSizeIntervalGrouping<double, double>
        {
            protected override double MinValue
            {
                get 
                {
                    return double.MinValue;
                }
            }

            protected override double MaxValue
            {
                get 
                {
                    return double.MaxValue;
                }
            }

            /// <summary>
            /// A new NumericLeaf holding Origin is built on each read; SizeNumeric does the same
            /// for Size.
            /// </summary>
            protected override IOperand<double> OriginNumericOperandProtected
            {
                get
                {
                    NumericLeaf leaf = new NumericLeaf();
                    leaf.Value = Origin;
                    return leaf;
                }
            }

            protected override IOperand<double> SizeNumeric
            {
                get
                {
                    NumericLeaf leaf = new NumericLeaf();
                    leaf.Value = Size;
                    return leaf;
                }
            }

            protected override double ToNumeric(double value)
            {
                return value;
            }

            protected override double ToNumericSize(double value)
            {
                return value;
            }

            protected override double FromNumeric(double value)
            {
                return value;
            }

            protected override IOperand<double> TOperandToNumeric(IOperand<double> operand)
            {
                return operand;
            }

            /// <summary>
            /// Creates a fresh editor control bound to this grouping on each call.
            /// </summary>
            protected override Control GetInputControlsInternal()
            {
                NumericFixedSizeIntervalGroupMembershipControl editor = new NumericFixedSizeIntervalGroupMembershipControl();

                editor.GroupMembership = this;

                return editor;
            }
        }

        /// <summary>
        /// Adds a PropertyManager with no persisted properties to the base grouping. Save and Load
        /// run the base first and then this manager, so both sides use the same order.
        /// </summary>
        public class VariableSizeIntervalGrouping :
            DataField.VariableSizeIntervalGrouping<double, double>,
            IPropertyManagerContainer
        {
            private static readonly string[] _persistProperties = new string[0];

            private PropertyManager _propertyManager = new PropertyManager(_persistProperties, new int[0]);

            #region IPropertyManagerContainer Members

            private PropertyManager.ContainerCollection ContainerTable
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// This manager's state goes at (level, index) and the base's at level + 1 slot 0. The
            /// base's set and dirty flags are then OR-ed with this manager's.
            /// </summary>
            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                _propertyManager.SaveState(savedPropertyManagers, level, index);

                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

                isAnyPropertySet |= _propertyManager.IsAnySet;
                isAnyPropertyDirty |= _propertyManager.IsAnyDirty;
            }

            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                _propertyManager.RestoreFromState(savedPropertyManagers, level, index);

                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
            }

            /// <summary>
            /// Base first, then this manager; MakeSetDirty follows the same order.
            /// </summary>
            protected override void ResetDirty()
            {
                base.ResetDirty();

                _propertyManager.ResetDirty();
            }

            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();

                _propertyManager.MakeSetDirty();
            }

            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                base.Save(writer);

                _propertyManager.Save(writer);
            }

            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);

                _propertyManager.Load(reader);
            }

            #endregion

            /// <summary>
            /// Origin is cast to NumericLeaf rather than wrapped in a new leaf, as
            /// FixedSizeIntervalGrouping does.
            /// </summary>
            protected override IOperand<double> OriginNumericOperandProtected
            {
                get
                {
                    return (NumericLeaf)Origin;
                }
            }

            protected override IOperand<double> TOperandToNumeric(IOperand<double> operand)
            {
                return operand;
            }

            protected override double MaxValue
            {
                get
                {
                    return double.MaxValue;
                }
            }

            protected override double MinValue
            {
                get 
                {
                    return double.MinValue;
                }
            }

            protected override double ToNumeric(double value)
            {
                return value;
            }

            /// <summary>
            /// Sizes are already double, so they are returned unchanged.
            /// </summary>
            internal override double ConvertSizeToDouble(double size)
            {
                return size;
            }

            protected override double FromNumeric(double value)
            {
                return value;
            }

            /// <summary>
            /// Creates a fresh editor control and hands it this grouping through
            /// SetGroupMembership.
            /// </summary>
            protected override Control GetInputControlsInternal()
            {
                NumericVariableSizeIntervalGroupMembershipControl editor = new NumericVariableSizeIntervalGroupMembershipControl();

                editor.SetGroupMembership(this);

                return editor;
            }
        }

        /// <summary>
        /// Closes the generic constant grouping over double? without adding members.
        /// </summary>
        internal class ConstantGrouping :
            DataField.ConstantGrouping<double?>
        {
        }
        #endregion

        /// <summary>
        /// Positions in _persistProperties and the index each PropertyManager call uses;
        /// ContainerTable registers the group membership under GroupMembershipIndex.
        /// </summary>
        private static class PropertyIndices
        {
            public const int AggregationMethodIndex = 0;
            public const int GroupMembershipIndex = 1;
            public const int IsMoneyIndex = 2;
            public const int PrecisionIndex = 3;
        }
    }
}
