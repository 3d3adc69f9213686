/*
 * Connects a date-and-time data field to grouping and aggregation, where every item is turned into
 * a nullable DateTime by ConvertToNullableDateTime. Each configurable property has a slot in
 * propertyManager: 0 is AggregationMethod, 1 GroupMembership, 2 ContentType and 3 Precision. The
 * Reset methods put a slot back to its default, and the ShouldSerialize methods report whether a
 * slot has been set. When no aggregation is set, Min is used, and grouping falls back to EqualDate
 * or EqualTime depending on the content. The lists of default choices also depend on the content.
 * The nested MonthGroupMembership saves and restores its own property manager together with the
 * base grouping state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data {
  /// <summary>
  ///   <para>
  ///     Represents a data field of type
  ///     <see cref="T:System.DateTime"/>.
  ///   </para>
  /// </summary>
  public sealed partial class DateTimeDataField : DataField, IPropertyManagerContainer {
    #region Methods
    #region IGroupMembership-related Methods
    /// <summary>
    /// Gets the aggregation method through GetAggregationMethod, so Min applies when nothing was
    /// set, and passes the converter that turns each item into a DateTime?.
    /// </summary>
    protected internal override object AggregateGroup(IDataGroup group) {
      return Aggregate<System.Nullable<System.DateTime>>(
          group, GetAggregationMethod(),
          new ConversionFunction<System.Nullable<System.DateTime>>(ConvertToNullableDateTime));
    }
    #endregion
    #region Other Methods
    /// <summary>
    /// A pattern of exactly one character is a standard .NET format specifier, such as "d", so it
    /// is expanded to the culture's first full pattern for that specifier. A longer pattern is
    /// returned unchanged, and so is an empty one. The pattern must not be null.
    /// </summary>
    private static string ResolveDateTimeFormat(string pattern, CultureInfo culture) {
      if(pattern.Length != 1)
        return pattern;

      string[] patterns = culture.DateTimeFormat.GetAllDateTimePatterns(pattern[0]);

      if(patterns != null && patterns.Length > 0)
        return patterns[0];
      else
        return pattern;
    }
    #endregion
    #endregion
    #region Public members

    /// <summary>
    /// The position of each name in this array is the slot index used in the Set, Reset and IsSet
    /// calls below, so reordering the names would mismatch the slots.
    /// </summary>
    static DateTimeDataField() {
      propertyNames = new string[] {
        "AggregationMethod", "GroupMembership", "ContentType", "Precision"
      };
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetAggregationMethod() {
      // Resets slot 0 to null, so the next read of AggregationMethod falls back to Min again.
      this.aggregationMethod = propertyManager.Reset<IAggregationMethod<
          System.Nullable<System.DateTime>>>(0, null);
    }

    /// <summary>
    /// The WinForms designer finds the ShouldSerialize and Reset methods by name through
    /// reflection, which is why a private method here still takes effect.
    /// </summary>
    private bool ShouldSerializeGroupMembership() {
      return propertyManager.IsSet(1);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetGroupMembership() {
      // Resetting slot 1 to null makes the GroupMembership getter build and initialize a fresh
      // default on its next read.
      this.groupMembership = propertyManager.Reset<IGroupMembership<
          System.Nullable<System.DateTime>>>(1, null);
    }

    private bool ShouldSerializeContentType() {
      return propertyManager.IsSet(2);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetContentType() {
      // Content returns to Date, which affects later default groupings and
      // DefaultGroupMembershipList.
      content = propertyManager.Reset<DateTimeContent>(
          2, DateTimeContent.Date);
    }

    private bool ShouldSerializePrecision() {
      return propertyManager.IsSet(3);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void ResetPrecision() {
      // Precision returns to Minute.
      currentPrecision = propertyManager.Reset<DateTimePrecision>(
          3, DateTimePrecision.Minute);
    }

    /// <summary>
    ///   <para>
    ///     Gets the aggregation method used to calculate the
    ///     aggregate value of a group of data field items.
    ///   </para>
    ///   <para>
    ///     If no aggregation method is set
    ///     "Min" is assumed.
    ///   </para>
    /// </summary>
    private IAggregationMethod<System.Nullable<System.DateTime>> GetAggregationMethod() {
      // The Min fallback is stored only in the field and not through propertyManager, so slot 0
      // still counts as unset and is not serialized.
      if (aggregationMethod == null)
        aggregationMethod = AggregationMethods.Min;

      return aggregationMethod;
    }

    [SuppressMessage("Microsoft.Usage", "CA2214")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public override IAggregationMethod AggregationMethod {
      get {
        return GetAggregationMethod();
      }
      set {
        // The incoming value must implement the DateTime? generic interface, because the cast
        // throws InvalidCastException otherwise.
        this.aggregationMethod = propertyManager.Set((IAggregationMethod<
            System.Nullable<System.DateTime>>) value, 0);

        // An existing entry with the same DisplayName is replaced at its index, so the list keeps
        // its order and holds one entry per name; a new name is appended at the end.
        for (int i = 0; i < AggregationMethodList.Count; i++) {
          if (aggregationMethod.DisplayName ==
              AggregationMethodList[i].DisplayName) {
            AggregationMethodList.RemoveAt(i);
            AggregationMethodList.Insert(i, (IAggregationMethod) aggregationMethod);
            InvalidateData();
            // Returning here stops the append below from adding the method a second time.
            return;
          }
        }

        AggregationMethodList.Add((IAggregationMethod) aggregationMethod);
        InvalidateData();
      }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public override IGroupMembership GroupMembership {
      get {
        // The default EqualDate grouping (EqualTime for times of day) is created lazily and must
        // be initialized with the converter and this field before use.
        if(groupMembership == null) {
          // The choice depends on content at the moment of first access. Changing content
          // afterwards does not replace a grouping that is already cached here.
          groupMembership = content == DateTimeContent.Time ? (IGroupMembership<DateTime?>) GroupMemberships.EqualTime : GroupMemberships.EqualDate;
          groupMembership.Initialize(
              new ConversionFunction<System.Nullable<System.DateTime>>(ConvertToNullableDateTime),
              this);
        }

        return groupMembership;
      }
      set {
        this.groupMembership = propertyManager.Set((IGroupMembership<System.Nullable<
            System.DateTime>>) value, 1);
        // As in the getter, Initialize must run before the grouping is used, so that it has the
        // converter and this field.
        this.groupMembership.Initialize(new ConversionFunction<System.Nullable<System.DateTime>>(
            ConvertToNullableDateTime), this);
        // The grouping is appended to GroupMembershipList on every set.
        GroupMembershipList.Add((IGroupMembership) groupMembership);
        InvalidateData();
      }
    }

    /// <summary>
    /// Every getter creates a new editor instance, so callers never share editor state.
    /// </summary>
    public static class EditorFactories {
      public static ConditionEditorBase Equal {
        get { return new DateTimeEqualConditionEditor(); }
      }

      public static ConditionEditorBase NotEqual {
        get { return new NotEqualConditionEditor3(); }
      }

      public static ConditionEditorBase LessThan {
        get { return new DateTimeLessThanEditor(); }
      }

      public static ConditionEditorBase LessThanEqual {
        get { return new LessThanEqualConditionEditor3(); }
      }

      public static ConditionEditorBase GreaterThan {
        get { return new DateTimeGreaterThanEditor(); }
      }

      public static ConditionEditorBase GreaterThanEqual {
        get { return new DateTimeConditionEditor(); }
      }

      public static ConditionEditorBase DayOfWeek {
        get { return new DayOfWeekConditionEditor(); }
      }

      public static ConditionEditorBase NotDayOfWeek {
        get { return new FieldConditionEditor(); }
      }

      public static ConditionEditorBase WeekOfMonth {
        get { return new DateTimeWeekOfMonthEditor(); }
      }

      public static ConditionEditorBase NotWeekOfMonth {
        get { return new NotWeekOfMonthEditor(); }
      }
    }

    public sealed partial class MonthGroupMembership :
        DataField.EqualKeyGrouping<int, System.DateTime>, IPropertyManagerContainer {
      private const int MonthCount = 12;
      private static readonly string[] fieldNames;
      /// <summary>
      /// Held in this grouping's own property manager as slot 0 and written as "MergeYears".
      /// </summary>
      private bool mergeYears;

      private PropertyManager.ContainerCollection GetContainers() {
        return null;
      }

      [CLSCompliant(false)]
      protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers,
          int level, int index, bool reverseOperations, out bool isAnyPropertySet,
          out bool isAnyPropertyDirty) {
        // This manager's state is written at the current level and index. The base state then goes
        // one level deeper at index 0, so nested managers form levels in the stream.
        propertyManager.SaveState(savedPropertyManagers, level, index);

        base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0,
            reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);

        // A property counts as set or dirty if either the base or this grouping's own manager
        // reports it.
        isAnyPropertySet = isAnyPropertySet || propertyManager.IsAnySet;
        isAnyPropertyDirty = isAnyPropertyDirty || propertyManager.IsAnyDirty;
      }

      [CLSCompliant(false)]
      protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers,
          int level, int index, bool reverseOperations) {
        // Reads in the same order that ResolveNestedProperties wrote, first this manager and then
        // the base at level + 1, so the stream stays aligned.
        propertyManager.RestoreFromState(savedPropertyManagers, level, index);

        base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
      }

      /// <summary>
      /// Both the base state and this grouping's own manager must be cleared, or stale dirty flags
      /// would remain.
      /// </summary>
      protected override void ResetDirty() {
        base.ResetDirty();
        propertyManager.ResetDirty();
      }

      protected override void MakeSetDirty() {
        base.MakeSetDirty();
        propertyManager.MakeSetDirty();
      }

      [CLSCompliant(false)]
      protected override void Save(IPersistWriter writer) {
        base.Save(writer);

        propertyManager.Save(writer);

        // Written after the base and the manager, and only when slot 0 should be serialized for
        // this writer.
        if (propertyManager.ShouldSerialize(writer, 0)) {
          writer.Write("MergeYears", mergeYears);
        }
      }
    }
    #endregion
    #region Others (3)
    #region Nested PropertyManager-related Properties
    /// <summary>
    /// A new array is built on each read, in the order Max, Min, First, Last.
    /// </summary>
    protected override DataField.IAggregationMethod[] DefaultAggregationMethodList {
      get {
        return new DataField.IAggregationMethod[] {
          DateTimeDataField.AggregationMethods.Max, DateTimeDataField.AggregationMethods.Min,
          DateTimeDataField.AggregationMethods.First, DateTimeDataField.AggregationMethods.Last
        };
      }
    }

    /// <summary>
    /// Date content offers nine groupings and Time offers three. DateTime offers thirteen, which
    /// combine the date and time kinds and add EqualValue.
    /// </summary>
    protected override DataField.IGroupMembership[] DefaultGroupMembershipList {
      get {
        switch (content) {
          case DateTimeContent.Date:
            return new DataField.IGroupMembership[] {
              DateTimeDataField.GroupMemberships.DayOfMonth,
              DateTimeDataField.GroupMemberships.DayOfWeek,
              DateTimeDataField.GroupMemberships.EqualDate,
              DateTimeDataField.GroupMemberships.FixedSizeInterval,
              DateTimeDataField.GroupMemberships.Month,
              DateTimeDataField.GroupMemberships.Outlook,
              DateTimeDataField.GroupMemberships.VariableSizeInterval,
              DateTimeDataField.GroupMemberships.Week,
              DateTimeDataField.GroupMemberships.Year
            };
          case DateTimeContent.Time:
            return new DataField.IGroupMembership[] {
              DateTimeDataField.GroupMemberships.EqualTime,
              DateTimeDataField.GroupMemberships.FixedSizeTimeInterval,
              DateTimeDataField.GroupMemberships.VariableSizeTimeInterval
            };
          case DateTimeContent.DateTime:
            return new DataField.IGroupMembership[] {
              DateTimeDataField.GroupMemberships.EqualValue,
              DateTimeDataField.GroupMemberships.EqualDate,
              DateTimeDataField.GroupMemberships.EqualTime,
              DateTimeDataField.GroupMemberships.DayOfMonth,
              DateTimeDataField.GroupMemberships.DayOfWeek,
              DateTimeDataField.GroupMemberships.FixedSizeInterval,
              DateTimeDataField.GroupMemberships.FixedSizeTimeInterval,
              DateTimeDataField.GroupMemberships.Month,
              DateTimeDataField.GroupMemberships.VariableSizeInterval,
              DateTimeDataField.GroupMemberships.VariableSizeTimeInterval,
              DateTimeDataField.GroupMemberships.Outlook,
              DateTimeDataField.GroupMemberships.Week,
              DateTimeDataField.GroupMemberships.Year
            };
        }

        // Any content value not handled above yields null instead of a list.
        return null;
      }
    }
    #endregion
    #endregion
  }
}
