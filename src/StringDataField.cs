/*
 * Describes a data field whose values are strings or chars, and the string-specific parts it plugs
 * into the data layer. These are filter editors, aggregation methods (First, Last, Min, Max) and
 * groupings (constant, equal value, interval, list of values). The aggregation method and group
 * membership each live in a PropertyManager slot. Save, Load and the nested-state methods walk
 * that slot, the base field and the membership in a fixed order. Groupings do two jobs: they build
 * StringCondition expression trees that map each row to a group label, and they build
 * GroupDefinitions whose comparer decides which values belong to a group. ConvertToString turns
 * every raw value into the string these parts compare, keeping null as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

// ReSharper disable once CheckNamespace
namespace SysaVo.WinForms.Data
{
    /// <summary>
    /// Holds one aggregation method and one group membership. Both are null until read or assigned,
    /// and the getters then fill in Min and EqualValue. Setting either one also swaps it into the
    /// matching option list and invalidates the field's data.
    /// </summary>
    public sealed class StringDataField : DataField, IPropertyManagerContainer
    {
        /// <summary>
        /// The order of these names fixes the slot numbers used with propertyManager: 0 is
        /// AggregationMethod and 1 is GroupMembership. The static constructor assigns them, and it
        /// runs before any instance field initializer passes the array to PropertyManager.
        /// </summary>
        private static readonly string[] PropertyNames;

        /// <summary>
        /// Null means no method has been chosen. GetAggregationMethod then substitutes Min on first
        /// read.
        /// </summary>
        private DataField.IAggregationMethod<string> aggregationMethod;
        /// <summary>
        /// Null means no grouping has been chosen. The GroupMembership getter then creates and
        /// initializes an EqualValue grouping.
        /// </summary>
        private DataField.IGroupMembership<string> groupMembership;

        #region Editor Factories

        /// <summary>
        /// Each property builds a new editor on every access, so two callers never receive the same
        /// editor instance.
        /// </summary>
        public static class EditorFactories
        {
            public static ConditionEditorBase Equal
            {
                get { return new StringEqualConditionEditor(); }
            }

            public static ConditionEditorBase NotEqual
            {
                get { return new NotEqualConditionEditor(); }
            }

            public static ConditionEditorBase Contains
            {
                get { return new ContainsConditionEditor(); }
            }

            public static ConditionEditorBase NotContains
            {
                get { return new NotContainsConditionEditor(); }
            }

            public static ConditionEditorBase StartsWith
            {
                get { return new StartsWithConditionEditor(); }
            }

            public static ConditionEditorBase NotStartsWith
            {
                get { return new NotStartsWithConditionEditor(); }
            }

            public static ConditionEditorBase EndsWith
            {
                get { return new EndsWithConditionEditor(); }
            }

            public static ConditionEditorBase NotEndsWith
            {
                get { return new NotEndsWithConditionEditor(); }
            }

            public static ConditionEditorBase LessThan
            {
                get { return new LessThanConditionEditor(); }
            }

            public static ConditionEditorBase LessThanEqual
            {
                get { return new LessThanEqualConditionEditor(); }
            }

            public static ConditionEditorBase GreaterThan
            {
                get { return new GreaterThanConditionEditor(); }
            }

            public static ConditionEditorBase GreaterThanEqual
            {
                get { return new GreaterThanEqualConditionEditor(); }
            }
        }

        #endregion

        /// <summary>
        /// Returns a new array on each call, in the order shown: equality, then ordering, then the
        /// substring tests, each paired with its negation.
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
                EditorFactories.LessThanEqual,
                EditorFactories.Contains,
                EditorFactories.NotContains,
                EditorFactories.StartsWith,
                EditorFactories.NotStartsWith,
                EditorFactories.EndsWith,
                EditorFactories.NotEndsWith,
            };
        }

        #region Aggregation Methods

        [TypeConverter(typeof(ExpandableObjectConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public override DataField.IAggregationMethod AggregationMethod
        {
            get { return GetAggregationMethod(); }

            set
            {
                // A value that does not implement IAggregationMethod<string> fails this cast with
                // InvalidCastException. Passing it through Set records slot 0, and
                // ShouldSerializeAggregationMethod and Save later read that record.
                aggregationMethod = propertyManager.Set((DataField.IAggregationMethod<string>)value, 0);

                // Entries are matched by DisplayName, so a new instance of an existing method
                // takes that method's position. For example, with the default list First, Last,
                // Min, Max, assigning a fresh Min replaces index 2. A method with an unknown name
                // is appended at the end.
                for (int i = 0; i < AggregationMethodList.Count; i++)
                {
                    if (aggregationMethod.DisplayName == AggregationMethodList[i].DisplayName)
                    {
                        AggregationMethodList.RemoveAt(i);
                        AggregationMethodList.Insert(i, aggregationMethod);

                        // Both branches invalidate the field's data, because anything computed
                        // with the previous method is out of date.
                        InvalidateData();
                        return;
                    }
                }
                AggregationMethodList.Add(aggregationMethod);
                InvalidateData();
            }
        }

        /// <summary>
        /// The getter builds new instances on each call. Min here is also the method
        /// GetAggregationMethod falls back to when none is set.
        /// </summary>
        protected override DataField.IAggregationMethod[] DefaultAggregationMethodList
        {
            get
            {
                return new DataField.IAggregationMethod[]
				{
                    AggregationMethods.First,
                    AggregationMethods.Last,
					AggregationMethods.Min,
					AggregationMethods.Max
				};
            }
        }

        /// <summary>
        /// Found by name through the ShouldSerialize/Reset pattern of System.ComponentModel. The
        /// property is serialized only when slot 0 was explicitly set.
        /// </summary>
        private bool ShouldSerializeAggregationMethod()
        {
            return propertyManager.IsSet(0);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetAggregationMethod()
        {
            // Clears slot 0 and leaves the field null. The next read of AggregationMethod
            // therefore hands out a new Min method.
            aggregationMethod = propertyManager.Reset(0, (DataField.IAggregationMethod<string>)null);
        }

        private DataField.IAggregationMethod<string> GetAggregationMethod()
        {
            // The default is assigned without calling propertyManager.Set, so a method reached
            // this way is not recorded in slot 0 and is not written by Save.
            if (aggregationMethod == null)
            {
                aggregationMethod = AggregationMethods.Min;
            }
            return aggregationMethod;
        }
        #endregion

        #region Group Memberships

        /// <summary>
        /// Hidden keeps designer code generation from writing this property. Save and Load persist
        /// it through slot 1 instead.
        /// </summary>
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override DataField.IGroupMembership GroupMembership
        {
            get
            {
                // The lazily created default is initialized in the same way as the setter and
                // InitializeGroupMembership do. This binds ConvertToString and this field before
                // any grouping work uses the membership.
                if (groupMembership == null)
                {
                    groupMembership = StringDataField.GroupMemberships.EqualValue;
                    groupMembership.Initialize(new DataField.ConversionFunction<string>(ConvertToString), this);
                }
                return groupMembership;
            }
            set
            {
                // The cast requires an IGroupMembership<string>, and Set records slot 1.
                // Initialize must follow, because a membership taken from GroupMemberships has no
                // conversion function or owning field yet.
                groupMembership = propertyManager.Set((DataField.IGroupMembership<string>)value, 1);
                groupMembership.Initialize(new DataField.ConversionFunction<string>(ConvertToString), this);

                // Entries are matched by Name, not DisplayName. Names come from Resources in
                // GroupMemberships, so assigning, for example, a new Interval grouping replaces
                // the list's Interval entry in place instead of adding a second one.
                for (int i = 0; i < GroupMembershipList.Count; i++)
                {
                    if (groupMembership.Name == GroupMembershipList[i].Name)
                    {
                        GroupMembershipList.RemoveAt(i);
                        GroupMembershipList.Insert(i, groupMembership);
                        InvalidateData();
                        return;
                    }
                }
                GroupMembershipList.Add(groupMembership);
                InvalidateData();
            }
        }

        /// <summary>
        /// Builds new instances in the order Constant, EqualValue, Interval, ListOfValues.
        /// EqualValue is also what the getter creates when nothing is set.
        /// </summary>
        protected override DataField.IGroupMembership[] DefaultGroupMembershipList
        {
            get
            {
                return new DataField.IGroupMembership[]
                {
                    StringDataField.GroupMemberships.Constant,
                    StringDataField.GroupMemberships.EqualValue,
                    StringDataField.GroupMemberships.Interval,
                    StringDataField.GroupMemberships.ListOfValues,
                };
            }
        }

        /// <summary>
        /// The membership is serialized only when slot 1 was explicitly set, either by the setter
        /// or by a value read in Load.
        /// </summary>
        private bool ShouldSerializeGroupMembership()
        {
            return propertyManager.IsSet(1);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetGroupMembership()
        {
            // After a reset the field is null, so the next read of GroupMembership creates and
            // initializes a fresh EqualValue grouping.
            groupMembership = propertyManager.Reset(1, (DataField.IGroupMembership<string>)null);
        }

        #endregion

        /// <summary>
        /// Tracks, per slot named in PropertyNames, whether a property was explicitly set or is
        /// dirty. Save, Load and the nested-state methods all go through it.
        /// </summary>
        private PropertyManager propertyManager = new PropertyManager(PropertyNames, new int[0]);

        /// <summary>
        /// A field built this way holds plain string values.
        /// </summary>
        public StringDataField() 
        {
            Type = typeof(string);
        }

        /// <summary>
        /// Takes the column's actual type, which FillFromSchema passes for any type
        /// SupportsDataType accepts, such as char or a nullable char.
        /// </summary>
        public StringDataField(Type type)
        {
            Type = type;
        }

        static StringDataField()
        {
            PropertyNames = new string[] { "AggregationMethod", "GroupMembership" };
        }

        /// <summary>
        /// Runs at the end of Load. A membership read from the stream was not assigned through the
        /// setter, so it has no conversion function or owning field until this call binds them. A
        /// null membership is left alone for the getter to default later.
        /// </summary>
        private void InitializeGroupMembership(IPersistReader reader)
        {
            if (this.groupMembership != null)
                this.groupMembership.Initialize(new DataField.ConversionFunction<string>(ConvertToString), this);
        }

        /// <summary>
        /// Null and DBNull stay null instead of becoming an empty string, so null values remain
        /// distinguishable in grouping and aggregation.
        /// </summary>
        private static string ConvertToString(object value)
        {
            if (value == null || value is DBNull)
                return null;
            // Any other value uses its own ToString. For example, the char 'x' becomes "x", and
            // DBNull.Value becomes null rather than the empty string.
            return value.ToString();
        }

        /// <summary>
        /// Only char and string data types are accepted, after Nullable is stripped from the type.
        /// Every other TypeCode returns false.
        /// </summary>
        public static bool SupportsDataType(Type type)
        {
            // For example, typeof(char?) is stripped to char, giving TypeCode.Char and true.
            // typeof(int) gives TypeCode.Int32 and false.
            switch (Type.GetTypeCode(DataField.RemoveNullableDecorator(type)))
            {
                case TypeCode.Char:
                    break;
                case TypeCode.String:
                    break;
                default:
                    return false;
            }
            return true;
        }

        protected internal override ILeafOperand CreateLeafOperand(object value)
        {
            // Null is rejected here rather than becoming a leaf with a null constant.
            if (value == null)
                throw new ArgumentException("value cannot be null", "value");
            StringLeaf stringLeaf = new StringLeaf();
            // Convert.ChangeType produces the string form of the value; a char 'a' yields "a". A
            // value that cannot be converted to string makes ChangeType throw.
            stringLeaf.Value = (string)System.Convert.ChangeType(value, typeof(string));
            return (ILeafOperand)stringLeaf;
        }

        /// <summary>
        /// The leaf is bound to the field itself rather than to a constant, so the expression reads
        /// each row's value of this field. IntervalGrouping.BuildGroupTree starts its tree from
        /// such a leaf.
        /// </summary>
        protected internal override ILeafOperand CreateLeafOperand()
        {
            StringLeaf stringLeaf = new StringLeaf();
            stringLeaf.Value = this;
            return (ILeafOperand)stringLeaf;
        }

        /// <summary>
        /// Registers the membership under slot 1, matching its position in PropertyNames, so its
        /// own property state is saved and restored with this field's. The as cast yields null for
        /// a membership that is not an IPropertyManagerContainer.
        /// </summary>
        private PropertyManager.ContainerCollection GetContainers()
        {
            PropertyManager.ContainerCollection containerCollection = new PropertyManager.ContainerCollection(1);
            containerCollection.Add(groupMembership as IPropertyManagerContainer, 1);
            return containerCollection;
        }

        [CLSCompliant(false)]
        protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
            // The state is written in this order: this field's manager at the given level and
            // index, then the base field at level + 1 index 0, then the nested membership at level
            // + 1 index 1. RestorePropertyManagers reads it back in the same order.
            this.propertyManager.SaveState(savedPropertyManagers, level, index);
            base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
            this.GetContainers().ResolveNestedProperties(ref this.propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
        }

        [CLSCompliant(false)]
        protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
            // Reads in exactly the order ResolveNestedProperties wrote: own manager, then base at
            // level + 1 index 0, then containers at level + 1 index 1.
            this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
            base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
            this.GetContainers().RestorePropertyManagers(ref this.propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations);
        }

        /// <summary>
        /// Clears dirty state on the base field first, then on the nested membership through slot
        /// 1.
        /// </summary>
        protected override void ResetDirty()
        {
            base.ResetDirty();
            this.GetContainers().ResetDirty(ref this.propertyManager);
        }

        /// <summary>
        /// Applies to the base field first, then to the nested membership registered under slot 1.
        /// </summary>
        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();
            this.GetContainers().MakeSetDirty(ref this.propertyManager);
        }

        [CLSCompliant(false)]
        protected override void Save(IPersistWriter writer)
        {
            // The base field's data comes first, then this manager's own record, then the two
            // properties. Load reads them back in this same sequence.
            base.Save(writer);
            this.propertyManager.Save(writer);
            // Each property is written only when the manager reports it should be for this writer.
            // A default that was never set is therefore left out of the stream.
            if (this.propertyManager.ShouldSerialize(writer, 0))
                writer.WriteObject("AggregationMethod", (object)this.aggregationMethod, (Type)null);
            if (!this.propertyManager.ShouldSerialize(writer, 1))
                return;
            writer.WriteObject("GroupMembership", (object)this.groupMembership, (Type)null);
        }

        [CLSCompliant(false)]
        protected override void Load(IPersistReader reader)
        {
            base.Load(reader);
            this.propertyManager.Load(reader);
            // When bit 1 of the reader's Style is clear, a property missing from the stream is
            // reset to its default. When the bit is set, missing properties keep their current
            // values. For example, with Style 0 an absent AggregationMethod becomes null and later
            // reads as Min.
            bool resetUnread = ((int)((IPersistBase)reader).Style & 1) == 0;
            bool read = false;
            if (this.propertyManager.ShouldSerialize(reader, 0))
            {
                // The current method is passed to ReadObject as the existing object. Only a
                // successful read is recorded in slot 0.
                DataField.IAggregationMethod<string> loadedMethod = (DataField.IAggregationMethod<string>)reader.ReadObject("AggregationMethod", (object)this.aggregationMethod, (Type)null, out read);
                if (read)
                    this.aggregationMethod = this.propertyManager.Set(loadedMethod, 0);
            }
            if (resetUnread && !read)
                this.ResetAggregationMethod();
            // The flag is cleared so a successful read of the first property cannot make the
            // second one count as read.
            read = false;
            if (this.propertyManager.ShouldSerialize(reader, 1))
            {
                DataField.IGroupMembership<string> loadedMembership = (DataField.IGroupMembership<string>)reader.ReadObject("GroupMembership", (object)this.groupMembership, (Type)null, out read);
                if (read)
                    this.groupMembership = this.propertyManager.Set(loadedMembership, 1);
            }
            if (resetUnread && !read)
                this.ResetGroupMembership();
            // Must come after both properties are loaded, so the membership that ends up in the
            // field is the one that gets bound.
            InitializeGroupMembership(reader);
        }

        protected internal override object AggregateGroup(IDataGroup group)
        {
            // Folds the group's values with the current method, defaulting to Min. ConvertToString
            // turns null and DBNull into null, which Min and Max skip. For example, the values
            // "b", DBNull and "a" aggregate under Min to "a".
            return (object)this.Aggregate<string>(group, this.GetAggregationMethod(), new DataField.ConversionFunction<string>(ConvertToString));
        }

        /// <summary>
        /// Groups values by user-defined items, each a title with a list of values. A value equal
        /// to any of an item's values, after trimming and with IgnoreCase applied, is labelled with
        /// that item's title. Other values keep their own text.
        /// </summary>
        public class ListOfValuesGrouping : DataField.GroupMembershipBase<string>, IPropertyManagerContainer, IComparer
        {
            /// <summary>
            /// The slot numbers are 0 for List and 1 for IgnoreCase.
            /// </summary>
            private static readonly string[] PropertyNames = new string[] { "List", "IgnoreCase" };

            /// <summary>
            /// Created lazily by the List getter or read in Load. OnListChanged is attached in
            /// either case, so edits mark slot 0 and raise NotifyChanged.
            /// </summary>
            private MonitoredCollection<StringDataField.ListOfValuesItem> list;
            private bool ignoreCase;
            private PropertyManager propertyManager = new PropertyManager(PropertyNames, new int[] { 1 });

            public ListOfValuesGrouping()
            {
            }

            private PropertyManager.ContainerCollection GetContainers()
            {
                PropertyManager.ContainerCollection containerCollection = new PropertyManager.ContainerCollection(1);
                // Registers the list's nested state under slot 0, matching List's position in
                // PropertyNames.
                containerCollection.Add((IPropertyManagerContainer)this.list, 0);
                return containerCollection;
            }

            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                // Uses the same layout as the field: own manager at level and index, base at level
                // + 1 index 0, and the list at level + 1 index 1.
                this.propertyManager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
                this.GetContainers().ResolveNestedProperties(ref this.propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
            }

            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
                this.GetContainers().RestorePropertyManagers(ref this.propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations);
            }

            protected override void ResetDirty()
            {
                base.ResetDirty();
                this.GetContainers().ResetDirty(ref this.propertyManager);
            }

            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                this.GetContainers().MakeSetDirty(ref this.propertyManager);
            }

            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                base.Save(writer);
                this.propertyManager.Save(writer);
                // List is written only when the manager says so. IgnoreCase is written on every
                // save.
                if (this.propertyManager.ShouldSerialize(writer, 0))
                    writer.WriteCollection("List", (ICollection)this.list, typeof(MonitoredCollection<StringDataField.ListOfValuesItem>), typeof(StringDataField.ListOfValuesItem));
                writer.Write("IgnoreCase", this.IgnoreCase);
            }

            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);
                this.propertyManager.Load(reader);
                // Style bit 1 clear means that List and IgnoreCase missing from the stream are
                // reset, to null and false.
                bool resetUnread = ((int)((IPersistBase)reader).Style & 1) == 0;
                bool read = false;
                if (this.propertyManager.ShouldSerialize(reader, 0))
                {
                    MonitoredCollection<StringDataField.ListOfValuesItem> loadedList = (MonitoredCollection<StringDataField.ListOfValuesItem>)reader.ReadCollection("List", (ICollection)this.list, typeof(MonitoredCollection<StringDataField.ListOfValuesItem>), typeof(StringDataField.ListOfValuesItem), out read);
                    if (read)
                        this.list = this.propertyManager.Set(loadedList, 0);
                }
                if (resetUnread && !read)
                    this.list = this.propertyManager.Reset(0, (MonitoredCollection<StringDataField.ListOfValuesItem>)null);
                read = false;
                if (this.propertyManager.ShouldSerialize(reader, 1))
                {
                    bool loadedIgnoreCase = false;
                    read = reader.Read("IgnoreCase", ref loadedIgnoreCase);
                    if (read)
                        this.IgnoreCase = loadedIgnoreCase;
                }
                if (resetUnread && !read)
                    this.IgnoreCase = false;
                // A list read from the stream did not pass through the List getter, so its change
                // handler is attached here.
                AttachListHandler(reader);
            }

            /// <summary>
            /// Gives the expression that reads the field's value. With the default NullUsage it is
            /// the plain field leaf. Otherwise null values are replaced by the field's NullValue,
            /// converted through ConversionFunction, so they are grouped and compared like that
            /// value.
            /// </summary>
            private IOperand<string> FieldLeaf
            {
                get
                {
                    if (this.DataField.NullUsage == default(NullUsage))
                    {
                        return (StringLeaf)(StringDataField)this.DataField;
                    }
                    StringCondition stringCondition = new StringCondition();
                    // The condition tests the row's value for null. The true branch yields the
                    // converted NullValue and the false branch yields the row's own value.
                    stringCondition.TestCondition = (IOperand<bool>)new StringIsNull((StringDataField)this.DataField);
                    StringLeaf stringLeaf = new StringLeaf();
                    stringLeaf.Value = ConversionFunction.Invoke(this.DataField.NullValue);
                    stringCondition.TrueExpression = (IOperand<string>)stringLeaf;
                    StringLeaf stringLeaf2 = new StringLeaf();
                    stringLeaf2.Value = (StringDataField)this.DataField;
                    stringCondition.FalseExpression = (IOperand<string>)stringLeaf2;
                    return (IOperand<string>)stringCondition;
                }
            }

            private void AttachListHandler(IPersistReader reader)
            {
                if (this.list != null)
                    this.list.CollectionChanged += new ListChangedEventHandler(this.OnListChanged);
            }

            private void OnListChanged(object sender, ListChangedEventArgs e)
            {
                // Any add, remove or replace in List marks slot 0 as set, so Save writes the list,
                // and it notifies the grouping's listeners.
                this.propertyManager.Set(0);
                this.NotifyChanged();
            }

            public Collection<StringDataField.ListOfValuesItem> List
            {
                get
                {
                    // Creating the list here is the only point, besides Load, where the change
                    // handler gets attached to a new list.
                    if (this.list == null)
                    {
                        this.list = new MonitoredCollection<StringDataField.ListOfValuesItem>();
                        this.list.CollectionChanged += new ListChangedEventHandler(this.OnListChanged);
                    }
                    return (Collection<StringDataField.ListOfValuesItem>)this.list;
                }
            }

            public bool IgnoreCase
            {
                get
                {
                    return this.ignoreCase;
                }
                set
                {
                    this.ignoreCase = value;
                }
            }

            protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
            {
                // The whole list of items becomes one nested condition tree starting at item 0.
                // The data fields and sort direction are not consulted, and supported is always
                // true.
                TreeGroupingExpression expression = new TreeGroupingExpression() { Tree = this.BuildGroupTree(0) };
                supported = true;
                return (IGroupingExpression)expression;
            }

            protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
            {
                // The filter value is looked up with List.Contains, which compares exactly,
                // without trimming or IgnoreCase. The first item holding it wins.
                string str = (string)right.Value;
                List<string> matchingValues = null;
                foreach (StringDataField.ListOfValuesItem item in this.List)
                {
                    if (item.Values.Contains(str))
                    {
                        matchingValues = item.Values;
                        break;
                    }
                }
                // A value found in no item filters by plain equality with that value.
                if (matchingValues == null)
                    return CreateConditionOperand("equal", left, this.DataField.CreateLeafOperand((object)str));
                // A value found in an item filters on every value of that item. Filtering on
                // "apple" in an item with apple and pear therefore matches both. This condition
                // reads the field through FieldLeaf rather than through left.
                return this.BuildValuesCondition(matchingValues, 0);
            }

            /// <summary>
            /// Builds a chain of conditions, one per non-empty item, that ends in the field's own
            /// value. For example, items Fruit {apple, pear}, Empty {} and Veg {leek} give
            /// Cond(apple or pear, "Fruit", Cond(leek, "Veg", field)).
            /// </summary>
            private IOperand<string> BuildGroupTree(int index)
            {
                if (index >= this.List.Count)
                    return this.FieldLeaf;
                string title = this.List[index].Title;
                List<string> values = this.List[index].Values;
                // Items with no values are skipped. This keeps BuildValuesCondition from indexing
                // into an empty list.
                if (values.Count == 0)
                    return this.BuildGroupTree(index + 1);
                IOperand<bool> condition = this.BuildValuesCondition(values, 0);
                StringCondition stringCondition = new StringCondition();
                stringCondition.TestCondition = condition;
                StringLeaf stringLeaf = new StringLeaf();
                stringLeaf.Value = title;
                stringCondition.TrueExpression = (IOperand<string>)stringLeaf;
                stringCondition.FalseExpression = this.BuildGroupTree(index + 1);
                return (IOperand<string>)stringCondition;
            }

            /// <summary>
            /// Builds a right-nested Or of equality tests starting at index. ["a","b","c"] becomes
            /// Or(eq a, Or(eq b, eq c)). values must hold an element at index; an empty list is
            /// never passed in by BuildGroupTree. As in CreateGroupFromValue, list values are
            /// trimmed and IgnoreCase applies.
            /// </summary>
            private IOperand<bool> BuildValuesCondition(List<string> values, int index)
            {
                IOperand<string> leafOperand = this.FieldLeaf;
                StringLeaf stringLeaf = new StringLeaf();
                // Null and empty strings are kept as they are, because calling Trim on null would
                // throw.
                stringLeaf.Value = string.IsNullOrEmpty(values[index]) ? values[index] : values[index].Trim();
                // Each equality test carries the grouping's IgnoreCase, so the tree matches the
                // same way CreateGroupFromValue does.
                IOperand<bool> rightHandOperand = (IOperand<bool>)new StringEqual(leafOperand, (IOperand<string>)stringLeaf) { IgnoreCase = this.IgnoreCase };
                if (index == values.Count - 1)
                    return rightHandOperand;
                return (IOperand<bool>)new Or(rightHandOperand, this.BuildValuesCondition(values, index + 1));
            }

            protected override GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                // The key is the trimmed text of the value. A null value stays null and matches no
                // list entry, since string.Compare orders null before every non-null string,
                // including "".
                string text = this.ConversionFunction.Invoke(value);
                string key = string.IsNullOrEmpty(text) ? text : text.Trim();
                // The expander is parsed before it is cloned, so each group definition gets its
                // own copy made after parsing.
                formatStringExpander.ParseXmlIfNeeded();
                formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
                foreach (StringDataField.ListOfValuesItem item in this.List)
                {
                    foreach (string listValue in item.Values)
                    {
                        string candidate = string.IsNullOrEmpty(listValue) ? listValue : listValue.Trim();
                        // Items and their values are scanned in list order, and the first match
                        // supplies the group title.
                        if (string.Compare(key, candidate, this.IgnoreCase) == 0)
                            return (GroupDefinition)new StringDataField.StringGroupDefinition(item.Title, (IComparer)this, formatStringExpander, dataFields, (DataField.GroupMembershipBase)this);
                    }
                }
                // An unmatched value becomes a group keyed by its untrimmed text. Compare trims
                // both sides, so values differing only in surrounding spaces still belong to this
                // group.
                return (GroupDefinition)new StringDataField.StringGroupDefinition(text, (IComparer)this, formatStringExpander, dataFields, (DataField.GroupMembershipBase)this);
            }

            protected override IComparer GetComparer()
            {
                // The grouping sorts and tests group membership with its own title-mapping
                // Compare.
                return (IComparer)this;
            }

            /// <summary>
            /// Values are trimmed and then mapped to their item's Title before being compared,
            /// matched as in CreateGroupFromValue: the first item in list order with a value equal
            /// to the trimmed text (honouring IgnoreCase) wins.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                string xText = this.ConversionFunction.Invoke(x);
                string yText = this.ConversionFunction.Invoke(y);
                xText = string.IsNullOrEmpty(xText) ? xText : xText.Trim();
                yText = string.IsNullOrEmpty(yText) ? yText : yText.Trim();
                // For example, with an item Fruit {apple, pear}, comparing " apple " with "pear"
                // maps both to "Fruit" and returns 0. Comparing "kiwi" with "Fruit" compares
                // "kiwi" against "Fruit" itself.
                return string.Compare(this.GetItemKey(xText), this.GetItemKey(yText), this.IgnoreCase);
            }

            /// <summary>
            /// Returns the title of the first item holding text, trimmed and compared with
            /// IgnoreCase. If no item holds it, the text itself is returned, so ungrouped values
            /// sort by their own text.
            /// </summary>
            private string GetItemKey(string text)
            {
                foreach (StringDataField.ListOfValuesItem item in this.List)
                {
                    foreach (string listValue in item.Values)
                    {
                        string candidate = string.IsNullOrEmpty(listValue) ? listValue : listValue.Trim();
                        if (string.Compare(text, candidate, this.IgnoreCase) == 0)
                            return item.Title;
                    }
                }
                return text;
            }

            protected override string DefaultTitle
            {
                get
                {
                    // {Key} is expanded by StringGroupDefinition.ExpandMacro into the group's
                    // title or value.
                    return "{Key}";
                }
            }

            protected override System.Windows.Forms.Control GetInputControlsInternal()
            {
                // Returns a new editor control bound to this grouping on each call.
                ListOfValuesGroupMembershipControl membershipControl = new ListOfValuesGroupMembershipControl();
                membershipControl.GroupMembership = (DataField.IGroupMembership)this;
                return (System.Windows.Forms.Control)membershipControl;
            }
        }

        /// <summary>
        /// One group of the list-of-values grouping: a title plus the values that map to it. Title
        /// goes through propertyManager slot 0; Values does not.
        /// </summary>
        public class ListOfValuesItem : IPropertyManagerContainer, IPersistable
        {
            private static readonly string[] PropertyNames = new string[] { "Title", "Values" };

            private string title;
            /// <summary>
            /// Starts as an empty list, so Values can be used without a null check until someone
            /// assigns null.
            /// </summary>
            private List<string> values = new List<string>();
            private PropertyManager propertyManager = new PropertyManager(PropertyNames, new int[] { 1 });

            [CLSCompliant(false)]
            protected virtual void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                this.propertyManager.SaveState(savedPropertyManagers, level, index);
                // An item has no nested containers, so the set and dirty flags come only from its
                // own manager.
                isAnyPropertySet = this.propertyManager.IsAnySet;
                isAnyPropertyDirty = this.propertyManager.IsAnyDirty;
            }

            void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                this.ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
            }

            [CLSCompliant(false)]
            protected virtual void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
            }

            void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
            }

            protected virtual void ResetDirty()
            {
                this.propertyManager.ResetDirty();
            }

            void IPropertyManagerContainer.ResetDirty()
            {
                this.ResetDirty();
            }

            protected virtual void MakeSetDirty()
            {
                this.propertyManager.MakeSetDirty();
            }

            void IPropertyManagerContainer.MakeSetDirty()
            {
                this.MakeSetDirty();
            }

            void IPersistable.Save(IPersistWriter writer)
            {
                this.Save(writer);
            }

            [CLSCompliant(false)]
            protected virtual void Save(IPersistWriter writer)
            {
                // Title is written only when slot 0 says so. Values is written on every save.
                this.propertyManager.Save(writer);
                if (this.propertyManager.ShouldSerialize(writer, 0))
                    writer.Write("Title", this.title);
                writer.WriteCollection("Values", (ICollection)this.Values, typeof(List<string>), typeof(string));
            }

            void IPersistable.Load(IPersistReader reader)
            {
                this.Load(reader);
            }

            [CLSCompliant(false)]
            protected virtual void Load(IPersistReader reader)
            {
                this.propertyManager.Load(reader);
                // As elsewhere, Style bit 1 clear means that a missing Title is reset to null and
                // missing Values become an empty list.
                bool resetUnread = ((int)((IPersistBase)reader).Style & 1) == 0;
                bool read = false;
                if (this.propertyManager.ShouldSerialize(reader, 0))
                {
                    string loadedTitle = null;
                    read = reader.Read("Title", ref loadedTitle);
                    if (read)
                        this.title = this.propertyManager.Set<string>(loadedTitle, 0);
                }
                if (resetUnread && !read)
                    this.ResetTitle();
                read = false;
                if (this.propertyManager.ShouldSerialize(reader, 1))
                {
                    // ReadCollection is given the current Values.
                    List<string> loadedValues = (List<string>)reader.ReadCollection("Values", (ICollection)this.Values, typeof(List<string>), typeof(string), out read);
                    if (read)
                        this.Values = loadedValues;
                }
                // A full load (style bit 1 clear) that finds no Values leaves the item with an
                // empty list.
                if (resetUnread && !read)
                    this.Values = new List<string>();
            }

            private bool ShouldSerializeTitle()
            {
                return this.propertyManager.IsSet(0);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetTitle()
            {
                this.title = this.propertyManager.Reset<string>(0, (string)null);
            }

            public ListOfValuesItem()
            {
            }

            /// <summary>
            /// Values are copied into a new list, so later changes to the passed array do not
            /// affect the item.
            /// </summary>
            public ListOfValuesItem(string title, params string[] values)
            {
                this.Title = title;
                this.Values = new List<string>((IEnumerable<string>)values);
            }

            public string Title
            {
                get
                {
                    return this.title;
                }
                set
                {
                    this.title = this.propertyManager.Set<string>(value, 0);
                }
            }

            public List<string> Values
            {
                get
                {
                    return this.values;
                }
                set
                {
                    // Assigning or editing this list bypasses propertyManager and raises no change
                    // notification. Only adding, removing or replacing whole items in the
                    // grouping's List does.
                    this.values = value;
                }
            }

            public override string ToString()
            {
                // Shows the title, or null when no title was set.
                return this.Title;
            }
        }

        /// <summary>
        /// Groups values by user-defined ranges [From, To), compared with string.Compare
        /// (culture-sensitive, with IgnoreCase). The first interval containing a value decides its
        /// group. A value in no interval forms a group of its own text.
        /// </summary>
        public class IntervalGrouping : DataField.GroupMembershipBase<string>, IPropertyManagerContainer, IComparer
        {
            /// <summary>
            /// The slot numbers are 0 for IgnoreCase and 1 for Intervals.
            /// </summary>
            private static readonly string[] PropertyNames = new string[] { "IgnoreCase", "Intervals" };

            private MonitoredCollection<StringDataField.IntervalDefinition> intervals;
            private bool ignoreCase;
            private PropertyManager propertyManager = new PropertyManager(PropertyNames, new int[1]);

            public IntervalGrouping()
            {
            }

            private PropertyManager.ContainerCollection GetContainers()
            {
                PropertyManager.ContainerCollection containerCollection = new PropertyManager.ContainerCollection(1);
                // Registers the intervals' nested state under slot 1, matching Intervals' position
                // in PropertyNames.
                containerCollection.Add((IPropertyManagerContainer)this.intervals, 1);
                return containerCollection;
            }

            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                this.propertyManager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
                this.GetContainers().ResolveNestedProperties(ref this.propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
            }

            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
                this.GetContainers().RestorePropertyManagers(ref this.propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations);
            }

            protected override void ResetDirty()
            {
                base.ResetDirty();
                this.GetContainers().ResetDirty(ref this.propertyManager);
            }

            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                this.GetContainers().MakeSetDirty(ref this.propertyManager);
            }

            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                base.Save(writer);
                this.propertyManager.Save(writer);
                // IgnoreCase is written on every save. Intervals is written only when slot 1 says
                // so.
                writer.Write("IgnoreCase", this.IgnoreCase);
                if (!this.propertyManager.ShouldSerialize(writer, 1))
                    return;
                writer.WriteCollection("Intervals", (ICollection)this.intervals, typeof(MonitoredCollection<StringDataField.IntervalDefinition>), typeof(StringDataField.IntervalDefinition));
            }

            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);
                this.propertyManager.Load(reader);
                // Style bit 1 clear means a missing IgnoreCase becomes false and missing Intervals
                // become null.
                bool resetUnread = ((int)((IPersistBase)reader).Style & 1) == 0;
                bool read = false;
                if (this.propertyManager.ShouldSerialize(reader, 0))
                {
                    bool loadedIgnoreCase = false;
                    read = reader.Read("IgnoreCase", ref loadedIgnoreCase);
                    if (read)
                        this.IgnoreCase = loadedIgnoreCase;
                }
                if (resetUnread && !read)
                    this.IgnoreCase = false;
                read = false;
                if (this.propertyManager.ShouldSerialize(reader, 1))
                {
                    MonitoredCollection<StringDataField.IntervalDefinition> loadedIntervals = (MonitoredCollection<StringDataField.IntervalDefinition>)reader.ReadCollection("Intervals", (ICollection)this.intervals, typeof(MonitoredCollection<StringDataField.IntervalDefinition>), typeof(StringDataField.IntervalDefinition), out read);
                    if (read)
                        this.intervals = this.propertyManager.Set(loadedIntervals, 1);
                }
                if (resetUnread && !read)
                    this.intervals = this.propertyManager.Reset(1, (MonitoredCollection<StringDataField.IntervalDefinition>)null);
                // A collection read from the stream did not pass through the Intervals getter, so
                // the change handler is attached here.
                AttachIntervalsHandler(reader);
            }

            public bool IgnoreCase
            {
                get
                {
                    return this.ignoreCase;
                }
                set
                {
                    this.ignoreCase = value;
                }
            }

            public Collection<StringDataField.IntervalDefinition> Intervals
            {
                get
                {
                    if (this.intervals == null)
                    {
                        // Creating the collection here attaches OnIntervalsChanged, so intervals
                        // added later get their back reference.
                        this.intervals = new MonitoredCollection<StringDataField.IntervalDefinition>();
                        this.intervals.CollectionChanged += new ListChangedEventHandler(this.OnIntervalsChanged);
                    }
                    return (Collection<StringDataField.IntervalDefinition>)this.intervals;
                }
            }

            private void OnIntervalsChanged(object sender, ListChangedEventArgs e)
            {
                // A newly added interval is given this grouping as its owner. Later edits to its
                // From, To or Title then call NotifyChanged on this grouping.
                if (e.ListChangedType == ListChangedType.ItemAdded)
                    this.intervals[e.NewIndex].GroupMembership = (DataField.GroupMembershipBase)this;
                this.NotifyChanged();
            }

            private void AttachIntervalsHandler(IPersistReader reader)
            {
                if (this.intervals != null)
                    this.intervals.CollectionChanged += new ListChangedEventHandler(this.OnIntervalsChanged);
            }

            protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
            {
                // Uses one condition tree over all intervals. The data fields and sort direction
                // are not consulted, and supported is always true.
                TreeGroupingExpression expression = new TreeGroupingExpression() { Tree = this.BuildGroupTree(0) };
                supported = true;
                return (IGroupingExpression)expression;
            }

            /// <summary>
            /// The filter spans the whole interval that contains the value, [From, To) with
            /// IgnoreCase applied, as CreateGroupFromValue groups. A value in no interval becomes the
            /// degenerate range [value, value], which acts as an equality test.
            /// </summary>
            protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
            {
                string str = (string)right.Value;
                ILeafOperand leafOperand1 = null;
                ILeafOperand leafOperand2 = null;
                // The upper bound stays inclusive only for the fallback range [value, value]. A
                // matched interval switches it to the exclusive lessThan.
                string upperBound = "lessThanEqual";
                foreach (StringDataField.IntervalDefinition interval in this.Intervals)
                {
                    // The first interval that matches wins.
                    if (string.Compare(str, interval.From, this.IgnoreCase) >= 0 && string.Compare(str, interval.To, this.IgnoreCase) < 0)
                    {
                        leafOperand1 = this.DataField.CreateLeafOperand((object)interval.From);
                        leafOperand2 = this.DataField.CreateLeafOperand((object)interval.To);
                        upperBound = "lessThan";
                        break;
                    }
                }
                if (leafOperand1 == null)
                {
                    leafOperand1 = this.DataField.CreateLeafOperand((object)str);
                    leafOperand2 = this.DataField.CreateLeafOperand((object)str);
                }
                // Both comparisons are cast so that they can take the grouping's IgnoreCase. The
                // interval boundaries are then tested the same way the match above found them.
                Expressions.StringComparison lower = (Expressions.StringComparison)this.CreateConditionOperand("greaterThanEqual", left, leafOperand1);
                Expressions.StringComparison upper = (Expressions.StringComparison)this.CreateConditionOperand(upperBound, left, leafOperand2);
                lower.IgnoreCase = upper.IgnoreCase = this.IgnoreCase;
                return new And(lower, upper);
            }

            /// <summary>
            /// Maps each row to the From of the first interval containing it, or to the row's own
            /// value when none does. For example, intervals [a, m) and [m, z) give Cond(a &lt;= v
            /// &lt; m, "a", Cond(m &lt;= v &lt; z, "m", v)).
            /// </summary>
            private IOperand<string> BuildGroupTree(int index)
            {
                IOperand<string> left = (IOperand<string>)this.DataField.CreateLeafOperand();
                // With AssumeValue, null values are replaced by the converted NullValue before
                // they are tested, so they fall into the interval that holds that value.
                if (this.DataField.NullUsage == NullUsage.AssumeValue)
                {
                    StringCondition nullCondition = new StringCondition();
                    StringIsNull stringIsNull = new StringIsNull();
                    stringIsNull.Operand = left;
                    nullCondition.TestCondition = (IOperand<bool>)stringIsNull;
                    StringLeaf nullLeaf = new StringLeaf();
                    nullLeaf.Value = this.ConversionFunction.Invoke(this.DataField.NullValue);
                    nullCondition.TrueExpression = (IOperand<string>)nullLeaf;
                    nullCondition.FalseExpression = left;
                    left = (IOperand<string>)nullCondition;
                }
                // Past the last interval, the (possibly null-substituted) field value itself is
                // the label.
                if (index >= this.Intervals.Count)
                    return left;

                string from = this.Intervals[index].From;
                string to = this.Intervals[index].To;
                And and = new And();
                StringLessThan stringLessThan = new StringLessThan();
                stringLessThan.LeftHandOperand = left;
                StringLeaf toLeaf = new StringLeaf();
                toLeaf.Value = to;
                stringLessThan.RightHandOperand = (IOperand<string>)toLeaf;
                stringLessThan.IgnoreCase = this.IgnoreCase;
                and.RightHandOperand = (IOperand<bool>)stringLessThan;
                StringGreaterThanEqual stringGreaterThanEqual = new StringGreaterThanEqual();
                stringGreaterThanEqual.LeftHandOperand = left;
                StringLeaf fromLeaf = new StringLeaf();
                fromLeaf.Value = from;
                stringGreaterThanEqual.RightHandOperand = (IOperand<string>)fromLeaf;
                stringGreaterThanEqual.IgnoreCase = this.IgnoreCase;
                and.LeftHandOperand = (IOperand<bool>)stringGreaterThanEqual;
                StringCondition stringCondition = new StringCondition();
                stringCondition.TestCondition = (IOperand<bool>)and;
                StringLeaf resultLeaf = new StringLeaf();
                // The tree labels a group by its From value, while CreateGroupFromValue labels it
                // by the interval's Title.
                resultLeaf.Value = from;
                stringCondition.TrueExpression = (IOperand<string>)resultLeaf;
                stringCondition.FalseExpression = this.BuildGroupTree(index + 1);
                return (IOperand<string>)stringCondition;
            }

            protected override GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                string str = this.ConversionFunction.Invoke(value);
                foreach (StringDataField.IntervalDefinition interval in this.Intervals)
                {
                    // This is the same [From, To) test with IgnoreCase that the filter uses. For
                    // example, "dog" falls in [a, m) because "dog" >= "a" and "dog" < "m".
                    if (string.Compare(str, interval.From, this.IgnoreCase) >= 0 && string.Compare(str, interval.To, this.IgnoreCase) < 0)
                    {
                        // The group's expander is built from the interval's Title. The default
                        // "{From} - {To}" is then expanded by IntervalGroupDefinition.
                        return (GroupDefinition)new StringDataField.IntervalGroupDefinition(interval.Title, interval.From, interval.To, (IComparer)this, new FormatStringExpander(interval.Title), dataFields, (DataField.GroupMembershipBase)this);
                    }
                }
                // A value in no interval gets a clone of the supplied expander, parsed first, and
                // a group keyed by its own text.
                formatStringExpander.ParseXmlIfNeeded();
                formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
                return (GroupDefinition)new StringDataField.StringGroupDefinition(str, (IComparer)this, formatStringExpander, dataFields, (DataField.GroupMembershipBase)this);
            }

            protected override IComparer GetComparer()
            {
                return (IComparer)this;
            }

            /// <summary>
            /// Treats x as an interval key of the form "From - To" when one matches exactly
            /// (ordinal, case-sensitive). It then returns 0 when y lies in that interval. For
            /// example, x = "a - m" and y = "dog" give 0. All other pairs fall back to
            /// string.Compare with IgnoreCase.
            /// </summary>
            public int Compare(object x, object y)
            {
                string str = this.ConversionFunction.Invoke(x);
                string other = this.ConversionFunction.Invoke(y);
                foreach (StringDataField.IntervalDefinition interval in this.Intervals)
                {
                    string intervalKey = string.Format("{0} - {1}", (object)interval.From, (object)interval.To);
                    if (intervalKey.Equals(str)
                        && string.Compare(other, interval.From, this.IgnoreCase) >= 0
                        && string.Compare(other, interval.To, this.IgnoreCase) < 0)
                        return 0;
                }
                return string.Compare(str, other, this.IgnoreCase);
            }

            protected override string DefaultTitle
            {
                get
                {
                    return "{Key}";
                }
            }

            /// <summary>
            /// Returns a non-negative score from the character differences of second over first. It
            /// stops at the first position where second is smaller. Because weight drops from 1 to
            /// 0 after the first step, only position 0 adds to the score. For example, ("ab", "cd")
            /// gives 2 and ("aa", "az") gives 0.
            /// </summary>
            internal int CompareText(string first, string second)
            {
                if (string.IsNullOrEmpty(second))
                    return 0;
                // With an empty first and a non-empty second, the score is the code of second's
                // first character minus 32, floored at 0.
                if (string.IsNullOrEmpty(first))
                    return Math.Max(0, (int)second[0] - 32);
                int length = Math.Min(first.Length, second.Length);
                int result = 0;
                int weight = 1;
                for (int index = 0; index < length; index++)
                {
                    int difference = (int)second[index] - (int)first[index];
                    if (difference < 0)
                        break;
                    if (difference > 0)
                        result += difference * weight;
                    weight /= 10;
                }
                return result;
            }

            protected override System.Windows.Forms.Control GetInputControlsInternal()
            {
                // Returns a new editor control bound to this grouping on each call.
                IntervalGroupMembershipControl membershipControl = new IntervalGroupMembershipControl();
                membershipControl.GroupMembership = (DataField.IGroupMembership)this;
                return (System.Windows.Forms.Control)membershipControl;
            }
        }

        /// <summary>
        /// One range of the interval grouping. From, To and Title are tracked in propertyManager
        /// slots 0, 1 and 2. Each setter notifies the owning grouping once it is known.
        /// </summary>
        public sealed class IntervalDefinition : IPropertyManagerContainer, IPersistable
        {
            private static readonly string[] PropertyNames = new string[] { "From", "To", "Title" };

            private string from;
            private string to;
            private string title;
            /// <summary>
            /// Set by IntervalGrouping.OnIntervalsChanged when the interval is added to a grouping.
            /// It stays null before that, and the setters then raise no notification.
            /// </summary>
            private DataField.GroupMembershipBase groupMembership;
            private PropertyManager propertyManager = new PropertyManager(PropertyNames, new int[0]);

            private void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                this.propertyManager.SaveState(savedPropertyManagers, level, index);
                isAnyPropertySet = this.propertyManager.IsAnySet;
                isAnyPropertyDirty = this.propertyManager.IsAnyDirty;
            }

            void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                this.ResolveNestedProperties(savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
            }

            private void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
            }

            void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                this.RestorePropertyManagers(savedPropertyManagers, level, index, reverseOperations);
            }

            private void ResetDirty()
            {
                this.propertyManager.ResetDirty();
            }

            void IPropertyManagerContainer.ResetDirty()
            {
                this.ResetDirty();
            }

            private void MakeSetDirty()
            {
                this.propertyManager.MakeSetDirty();
            }

            void IPropertyManagerContainer.MakeSetDirty()
            {
                this.MakeSetDirty();
            }

            void IPersistable.Save(IPersistWriter writer)
            {
                this.Save(writer);
            }

            private void Save(IPersistWriter writer)
            {
                // Each of From, To and Title is written only when its slot says it should be.
                this.propertyManager.Save(writer);
                if (this.propertyManager.ShouldSerialize(writer, 0))
                    writer.Write("From", this.from);
                if (this.propertyManager.ShouldSerialize(writer, 1))
                    writer.Write("To", this.to);
                if (!this.propertyManager.ShouldSerialize(writer, 2))
                    return;
                writer.Write("Title", this.title);
            }

            void IPersistable.Load(IPersistReader reader)
            {
                this.Load(reader);
            }

            private void Load(IPersistReader reader)
            {
                this.propertyManager.Load(reader);
                // Style bit 1 clear means that any of From, To or Title missing from the stream is
                // reset to null.
                bool resetUnread = ((int)((IPersistBase)reader).Style & 1) == 0;
                bool read = false;
                if (this.propertyManager.ShouldSerialize(reader, 0))
                {
                    string loadedFrom = null;
                    read = reader.Read("From", ref loadedFrom);
                    if (read)
                        this.from = this.propertyManager.Set<string>(loadedFrom, 0);
                }
                if (resetUnread && !read)
                    this.ResetFrom();
                read = false;
                if (this.propertyManager.ShouldSerialize(reader, 1))
                {
                    string loadedTo = null;
                    read = reader.Read("To", ref loadedTo);
                    if (read)
                        this.to = this.propertyManager.Set<string>(loadedTo, 1);
                }
                if (resetUnread && !read)
                    this.ResetTo();
                read = false;
                if (this.propertyManager.ShouldSerialize(reader, 2))
                {
                    string loadedTitle = null;
                    read = reader.Read("Title", ref loadedTitle);
                    if (read)
                        this.title = this.propertyManager.Set<string>(loadedTitle, 2);
                }
                if (resetUnread && !read)
                    this.ResetTitle();
            }

            private bool ShouldSerializeFrom()
            {
                return this.propertyManager.IsSet(0);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetFrom()
            {
                this.from = this.propertyManager.Reset<string>(0, (string)null);
            }

            private bool ShouldSerializeTo()
            {
                return this.propertyManager.IsSet(1);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetTo()
            {
                this.to = this.propertyManager.Reset<string>(1, (string)null);
            }

            private bool ShouldSerializeTitle()
            {
                return this.propertyManager.IsSet(2);
            }

            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetTitle()
            {
                this.title = this.propertyManager.Reset<string>(2, (string)null);
            }

            public IntervalDefinition()
            {
                // The default title is also recorded as set in slot 2. IntervalGroupDefinition
                // expands its {From} and {To} tokens into the bounds.
                this.Title = "{From} - {To}";
            }

            /// <summary>
            /// Chaining to the default constructor first assigns the default title. The bounds are
            /// then set, and the three-argument overload overwrites the title last.
            /// </summary>
            public IntervalDefinition(string from, string to)
                : this()
            {
                this.From = from;
                this.To = to;
            }

            public IntervalDefinition(string from, string to, string title)
                : this(from, to)
            {
                this.Title = title;
            }

            internal DataField.GroupMembershipBase GroupMembership
            {
                get
                {
                    return this.groupMembership;
                }
                set
                {
                    this.groupMembership = value;
                }
            }

            public string From
            {
                get
                {
                    return this.from;
                }
                set
                {
                    // Records slot 0 and, when the interval belongs to a grouping, notifies it
                    // that its grouping changed.
                    this.from = this.propertyManager.Set<string>(value, 0);
                    if (this.groupMembership == null)
                        return;
                    this.groupMembership.NotifyChanged();
                }
            }

            public string To
            {
                get
                {
                    return this.to;
                }
                set
                {
                    this.to = this.propertyManager.Set<string>(value, 1);
                    if (this.groupMembership == null)
                        return;
                    this.groupMembership.NotifyChanged();
                }
            }

            public string Title
            {
                get
                {
                    return this.title;
                }
                set
                {
                    this.title = this.propertyManager.Set<string>(value, 2);

                    if (this.groupMembership == null)
                        return;
                    this.groupMembership.NotifyChanged();
                }
            }

            public override string ToString()
            {
                return this.Title;
            }
        }

        /// <summary>
        /// A group created from an interval. It keeps the interval's From and To for title macros
        /// and for membership tests.
        /// </summary>
        private sealed class IntervalGroupDefinition : StringDataField.StringGroupDefinition
        {
            private string from;
            private string to;

            public string GetFrom()
            {
                return this.from;
            }

            private void SetFrom(string value)
            {
                this.from = value;
            }

            public string GetTo()
            {
                return this.to;
            }

            private void SetTo(string value)
            {
                this.to = value;
            }

            public IntervalGroupDefinition(string groupValue, string from, string to, IComparer valueComparer, FormatStringExpander formatStringExpander, DataFieldCollection dataFields, DataField.GroupMembershipBase groupMembership)
              : base(groupValue, valueComparer, formatStringExpander, dataFields, groupMembership)
            {
                this.SetFrom(from);
                this.SetTo(to);
            }

            /// <summary>
            /// Only the {From} and {To} tokens are expanded here, and this override does not call
            /// the base one. A {Key} token in an interval title is therefore left unexpanded by
            /// this method.
            /// </summary>
            protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item, FormatStringExpander.Token token, CultureInfo culture)
            {
                string str = (string)null;
                if (token.Value == "From")
                    str = this.ExpandFormat(this.GetFrom());
                else if (token.Value == "To")
                    str = this.ExpandFormat(this.GetTo());
                if (str == null)
                    return;
                if (item == null)
                    item = (FormatStringExpander.IRenderableItem)new FormatStringExpander.TextItem();
                item.Value = (object)str;
            }

            public override bool Belongs(object value)
            {
                // Tests a value against the key "From - To", which IntervalGrouping.Compare
                // recognizes. For example, the group for [a, m) gets the key "a - m", and "dog"
                // belongs to it.
                return this.GetValueComparer().Compare((object)string.Format("{0} - {1}", (object)this.GetFrom(), (object)this.GetTo()), value) == 0;
            }
        }

        /// <summary>
        /// Each property returns a new grouping whose Name comes from Resources. The
        /// GroupMembership setter matches on that Name when it replaces list entries.
        /// </summary>
        public static class GroupMemberships
        {
            public static DataField.EqualValueGrouping<string> EqualValue
            {
                get
                {
                    return new StringDataField.EqualValueGrouping()
                    {
                        Name = Resources.StringEqualValueGrouping
                    };
                }
            }

            public static StringDataField.ListOfValuesGrouping ListOfValues
            {
                get
                {
                    return new StringDataField.ListOfValuesGrouping()
                    {
                        Name = Resources.ListOfValuesGrouping
                    };
                }
            }

            public static StringDataField.IntervalGrouping Interval
            {
                get
                {
                    return new StringDataField.IntervalGrouping()
                    {
                        Name = Resources.StringIntervalGrouping
                    };
                }
            }

            public static DataField.ConstantGrouping<string> Constant
            {
                get
                {
                    return new StringDataField.ConstantGrouping()
                    {
                        Name = Resources.ConstantIntervalGrouping
                    };
                }
            }
        }

        internal class EqualValueGrouping : DataField.EqualValueGrouping<string>
        {
            public EqualValueGrouping()
            {
            }
        }

        internal class ConstantGrouping : DataField.ConstantGrouping<string>
        {
            public ConstantGrouping()
            {
            }
        }

        private class MinAggregationMethod : DataField.IAggregationMethod<string>, DataField.IAggregationMethod
        {
            string DataField.IAggregationMethod.DisplayName
            {
                get
                {
                    return Resources.MinAggregationMethodName;
                }
            }

            string DataField.IAggregationMethod.Key
            {
                get
                {
                    return "Min";
                }
            }

            public NumericConverter CreateNumericConverter(Type type)
            {
                return (NumericConverter)null;
            }

            /// <summary>
            /// Null values are skipped, and the first non-null value starts the result. For
            /// example, current "b" and value "a" give "b".CompareTo("a") &gt; 0, so "a" is kept.
            /// On a tie the incoming value is returned.
            /// </summary>
            public string Aggregate(string current, string value, int count, bool isLast)
            {
                if (value == null)
                    return current;
                if (current == null)
                    return value;
                if (current.CompareTo(value) < 0)
                    return current;
                return value;
            }
        }

        private class MaxAggregationMethod : DataField.IAggregationMethod<string>, DataField.IAggregationMethod
        {
            string DataField.IAggregationMethod.DisplayName
            {
                get
                {
                    return Resources.MaxAggregationMethodName;
                }
            }

            string DataField.IAggregationMethod.Key
            {
                get
                {
                    return "Max";
                }
            }

            public NumericConverter CreateNumericConverter(Type type)
            {
                return (NumericConverter)null;
            }

            /// <summary>
            /// Same as Min with the comparison reversed. For example, current "b" and value "a"
            /// keep "b", and a null value leaves current unchanged.
            /// </summary>
            public string Aggregate(string current, string value, int count, bool isLast)
            {
                if (value == null)
                    return current;
                if (current == null)
                    return value;
                if (current.CompareTo(value) > 0)
                    return current;
                return value;
            }
        }

        /// <summary>
        /// Each property returns a new method instance. The AggregationMethod setter matches on
        /// DisplayName when it replaces list entries.
        /// </summary>
        public static class AggregationMethods
        {
            public static DataField.IAggregationMethod<string> First
            {
                get
                {
                    return new DataField.FirstAggregationMethod<string>();
                }
            }

            public static DataField.IAggregationMethod<string> Last
            {
                get
                {
                    return new DataField.LastAggregationMethod<string>();
                }
            }

            public static DataField.IAggregationMethod<string> Min
            {
                get
                {
                    return new StringDataField.MinAggregationMethod();
                }
            }

            public static DataField.IAggregationMethod<string> Max
            {
                get
                {
                    return new StringDataField.MaxAggregationMethod();
                }
            }
        }

        /// <summary>
        /// A group keyed by one string. Membership is decided by the grouping's comparer, so a
        /// list-of-values group titled Fruit accepts "apple" when apple is one of Fruit's values.
        /// </summary>
        private class StringGroupDefinition : DataField.GroupDefinition
        {
            private IComparer valueComparer;
            private string groupValue;

            protected IComparer GetValueComparer()
            {
                return this.valueComparer;
            }

            protected void SetValueComparer(IComparer value)
            {
                this.valueComparer = value;
            }

            public string GetGroupValue()
            {
                return this.groupValue;
            }

            private void SetGroupValue(string value)
            {
                this.groupValue = value;
            }

            public StringGroupDefinition(string groupValue, IComparer valueComparer, FormatStringExpander formatStringExpander, DataFieldCollection dataFields, DataField.GroupMembershipBase groupMembership)
              : base(formatStringExpander, dataFields, groupMembership)
            {
                this.SetValueComparer(valueComparer);
                this.SetGroupValue(groupValue);
            }

            public override bool Belongs(object value)
            {
                // The group value is passed as the first argument. IntervalGrouping.Compare relies
                // on that order to recognize an interval key.
                return this.GetValueComparer().Compare((object)this.GetGroupValue(), value) == 0;
            }

            protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item, FormatStringExpander.Token token, CultureInfo culture)
            {
                if (!(token.Value == "Key"))
                    return;
                if (item == null)
                    item = (FormatStringExpander.IRenderableItem)new FormatStringExpander.TextItem();
                // A null group value, such as the group of null values, is titled with
                // Resources.NullGroupTitle instead of being expanded.
                string text = this.GetGroupValue() != null ? this.ExpandFormat(this.GetGroupValue()) : Resources.NullGroupTitle;
                item.Value = (object)text;
            }
        }
    }
}
