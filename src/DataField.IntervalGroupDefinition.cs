/*
 * Sorts and groups a data field's values into numeric intervals. CreateGroupFromValue turns one
 * value into an IntervalGroupDefinition by asking the grouping for the interval's start, end and
 * title under a sort direction, or into a null group when the value does not convert. Each
 * definition later decides membership through Belongs, using its bounds, which end is open and the
 * field's overall minimum and maximum. The IComparer implementation orders nulls first and, unless
 * OriginMode is FirstRecord, compares values by the start of their interval. In FirstRecord mode
 * the origin is fixed from the first value passed through GetIntervalStart, so the order of those
 * calls decides where intervals begin.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
    public abstract partial class DataField : IPersistable, IStringIndexed, IComparer, IStringAmbient, IDataFieldEx, IPropertyManagerContainer
    {
        public abstract partial class IntervalGrouping<T> : EqualValueGrouping<T?>, IPropertyManagerContainer, IComparer
            where T : struct, IComparable<T>
        {
            internal partial class IntervalGroupDefinition : GroupDefinition
            {
                /// <summary>
                /// Lowest and highest values of the field; Belongs uses them only to let a value
                /// sitting exactly on the outer edge of the first or last range into that range.
                /// </summary>
                private T minValue;
                private T maxValue;
                /// <summary>
                /// Turns a raw cell value into T?, with null meaning the value has no numeric form.
                /// </summary>
                private ConversionFunction<T?> conversionFunction;
                /// <summary>
                /// When true the definition matches only null and DBNull; start, end and the bounds
                /// are then not used.
                /// </summary>
                private bool isNullGroup;
                private SortDirection sortDirection;
                private T start;
                private T end;
                private EndPoint openEndPoint;

                internal bool IsNullGroup()
                {
                    return isNullGroup;
                }
                internal void SetIsNullGroup(bool value)
                {
                    isNullGroup = value;
                }
                protected SortDirection GetSortDirection()
                {
                    return sortDirection;
                }
                protected void SetSortDirection(SortDirection value)
                {
                    sortDirection = value;
                }

                public T GetStart()
                {
                    return start;
                }
                private void SetStart(T value)
                {
                    start = value;
                }
                public T GetEnd()
                {
                    return end;
                }
                private void SetEnd(T value)
                {
                    end = value;
                }
                public EndPoint GetOpenEndPoint()
                {
                    return openEndPoint;
                }
                public void SetOpenEndPoint(EndPoint value)
                {
                    openEndPoint = value;
                }
                /// <summary>
                /// Builds a null group: start and end keep their default values and only the
                /// conversion function and open end are stored.
                /// </summary>
                public IntervalGroupDefinition(
                    ConversionFunction<T?> conversionFunction,
                    FormatStringExpander formatStringExpander,
                    DataFieldCollection dataFields,
                    EndPoint endPoint,
                    GroupMembershipBase dataField
                ) :
                    base(formatStringExpander, dataFields, dataField)
                {
                    this.conversionFunction = conversionFunction;
                    SetIsNullGroup(true);
                    SetOpenEndPoint(endPoint);
                }

                /// <summary>
                /// Builds a range group by running the null-group constructor first, then clearing
                /// the null flag and storing the bounds, direction and field extremes.
                /// </summary>
                public IntervalGroupDefinition(
                    T start, T end,
                    ConversionFunction<T?> conversionFunction,
                    SortDirection sortDirection,
                    FormatStringExpander formatStringExpander,
                    DataFieldCollection dataFields,
                    EndPoint endPoint,
                    T minValue,
                    T maxValue,
                    GroupMembershipBase dataField
                ) :
                    this(conversionFunction, formatStringExpander, dataFields, endPoint, dataField)
                {
                    SetStart(start);
                    SetEnd(end);
                    SetIsNullGroup(false);
                    SetSortDirection(sortDirection);
                    this.minValue = minValue;
                    this.maxValue = maxValue;
                }

                public override bool Belongs(object valueObj)
                {
                    // A null group takes null and DBNull, and a range group never does, so each
                    // value lands in exactly one of the two kinds.
                    if (IsNullGroup())
                        return valueObj == null || valueObj is DBNull;
                    if (valueObj == null || valueObj is DBNull)
                        return false;
                    // Assumes the conversion yields a value for every non-null, non-DBNull input,
                    // because Nullable.Value throws on an empty result.
                    T value = conversionFunction(valueObj).Value;
                    // When the open end is on the start side (left open and ascending, or right
                    // open and descending), the start is normally excluded. In that case a value
                    // equal to the first value of the order (minValue ascending, maxValue
                    // descending) is still let into the range that starts at it. Otherwise that
                    // value would fall into no range. Example: ascending (0,10] with minValue 0
                    // accepts 0.
                    T first = GetSortDirection() == SortDirection.Ascending ? minValue : maxValue;
                    T last = GetSortDirection() == SortDirection.Ascending ? maxValue : minValue;
                    // True for left open with ascending order or right open with descending order,
                    // the cases where the start side is the open one.
                    if ((GetOpenEndPoint() == EndPoint.Left) == (GetSortDirection() == SortDirection.Ascending))
                    {
                        if (GetStart().Equals(first) && value.Equals(first))
                            return true;
                    }
                    else
                    {
                        // In the other case the end side is open, so a value equal to the last
                        // value of the order would fall out of the last range. It is accepted when
                        // this range ends at it. Example: ascending [90,100) with maxValue 100
                        // accepts 100.
                        if (GetEnd().Equals(last) && value.Equals(last))
                            return true;
                    }
                    // The checks below read the enum's default value as one open end. Ascending
                    // with the default gives [start, end), so start 10 and end 20 accept 10 and
                    // reject 20; any other value gives (start, end].
                    if (GetSortDirection() == SortDirection.Ascending)
                    {
                        if (GetOpenEndPoint() == default(EndPoint))
                        {
                            if (CompareValues(value, GetStart()) < 0)
                                return false;
                            return CompareValues(value, GetEnd()) < 0;
                        }
                        if (CompareValues(value, GetStart()) <= 0)
                            return false;
                        return CompareValues(value, GetEnd()) <= 0;
                    }
                    else
                    {
                        // Descending ranges run from start down to end. With the default open end,
                        // start 20 and end 10 accept 10 and reject 20; with any other value the
                        // range accepts 20 and rejects 10.
                        if (GetOpenEndPoint() == default(EndPoint))
                        {
                            if (CompareValues(value, GetStart()) >= 0)
                                return false;
                            return CompareValues(value, GetEnd()) >= 0;
                        }
                        if (CompareValues(value, GetStart()) > 0)
                            return false;
                        return CompareValues(value, GetEnd()) > 0;
                    }
                }

                /// <summary>
                /// The constraint on T guarantees IComparable&lt;T&gt;, so the first branch does
                /// the comparison; a negative result means x orders before y.
                /// </summary>
                private static int CompareValues(T x, T y)
                {
                    IComparable<T> genericComparable = x;
                    if (genericComparable != null)
                        return genericComparable.CompareTo(y);
                    IComparable comparable = (object)x as IComparable;
                    if (comparable != null)
                        return comparable.CompareTo(y);
                    return 0;
                }
            }

            /// <summary>
            /// OriginMode and OpenEndPoint sit at positions 1 and 2 of this array, the same numbers
            /// their setters pass to propertyManager.Set.
            /// </summary>
            static IntervalGrouping()
            {
                PropertyNames = new string[] { "Origin", "OriginMode", "OpenEndPoint", "PrecisionDigits", "Epsilon" };
            }

            int IComparer.Compare(object a, object b)
            {
                T? valueA = ConversionFunction(a);
                T? valueB = ConversionFunction(b);
                // Null values order before all others, and two nulls compare equal, which matches
                // the separate null group.
                if (!valueA.HasValue)
                {
                    if (!valueB.HasValue)
                        return 0;
                    else
                        return -1;
                }
                else
                {
                    if (!valueB.HasValue)
                        return 1;
                    else
                    {
                        // FirstRecord compares the raw values. Other modes compare interval
                        // starts, so all values inside one interval compare as equal and keep the
                        // group together.
                        if (OriginMode == IntervalOriginMode.FirstRecord)
                            return valueA.Value.CompareTo(valueB.Value);
                        else
                            return this.GetIntervalStart(valueA.Value, DataField.SortDirection).CompareTo(this.GetIntervalStart(valueB.Value, DataField.SortDirection));
                    }
                }
            }

            /// <summary>
            /// Records the sort direction as a side effect, which the matching end and title calls
            /// repeat.
            /// </summary>
            protected T GetIntervalStart(T value, SortDirection sortDirection)
            {
                this.SortDirection = sortDirection;
                // In FirstRecord mode the first value seen becomes the origin and later intervals
                // are measured from it.
                if (OriginMode == IntervalOriginMode.FirstRecord && !DataOriginIsKnown)
                {
                    origin = value;
                    DataOriginIsKnown = true;
                }
                if (sortDirection == SortDirection.Ascending)
                    return GetIntervalStartAscending(value);
                else
                    return GetIntervalStartDescending(value);
            }
            protected T GetIntervalEnd(T value, SortDirection sortDirection)
            {
                this.SortDirection = sortDirection;
                if (sortDirection == SortDirection.Ascending)
                    return GetIntervalEndAscending(value);
                else
                    return GetIntervalEndDescending(value);
            }
            protected string GetIntervalTitle(T value, SortDirection sortDirection)
            {
                this.SortDirection = sortDirection;
                if (sortDirection == SortDirection.Ascending)
                    return GetIntervalTitleAscending(value);
                else
                    return GetIntervalTitleDescending(value);
            }

            /// <summary>
            /// The passed expander is replaced in both branches by one built from the group's own
            /// title.
            /// </summary>
            protected override GroupDefinition CreateGroupFromValue(
                object value,
                SortDirection sortDirection,
                FormatStringExpander formatStringExpander,
                DataFieldCollection dataFields
            )
            {
                T? valueT = ConversionFunction(value);
                if (!valueT.HasValue)
                {
                    // Values that do not convert go to a null group titled from the resources,
                    // whatever the value's type.
                    formatStringExpander = new FormatStringExpander(Resources.NullGroupTitle);
                    return new IntervalGroupDefinition(ConversionFunction, formatStringExpander, dataFields, OpenEndPoint, this);
                }
                T valueT2 = valueT.Value;
                // Start is computed first because it may fix the origin in FirstRecord mode, and
                // end and title must be measured from that same origin.
                T start = GetIntervalStart(valueT2, sortDirection);
                T end = GetIntervalEnd(valueT2, sortDirection);
                string title = GetIntervalTitle(valueT2, sortDirection);
                formatStringExpander = new FormatStringExpander(title);
                return new IntervalGroupDefinition(
                    start,
                    end,
                    ConversionFunction,
                    sortDirection,
                    formatStringExpander,
                    dataFields,
                    OpenEndPoint,
                    MinValue,
                    MaxValue,
                    this
                );
            }

            protected override string DefaultTitle
            {
                get { return Resources.IntervalGroupTitle; }
            }
            public IntervalOriginMode OriginMode
            {
                get { return originMode; }
                set
                {
                    // Only a real change is stored through the property manager and raised through
                    // NotifyChanged, so setting the same value again does nothing.
                    if (this.originMode != value)
                    {
                        this.originMode = propertyManager.Set(value, 1);
                        NotifyChanged();
                    }
                }
            }
            public EndPoint OpenEndPoint
            {
                get { return openEndPoint; }
                set
                {
                    // Changing the open end alters which edge of each range Belongs accepts, so
                    // listeners are told through NotifyChanged.
                    if (this.openEndPoint != value)
                    {
                        this.openEndPoint = propertyManager.Set(value, 2);
                        NotifyChanged();
                    }
                }
            }

            /// <summary>
            /// Unlike OriginMode and OpenEndPoint, this setter writes the field directly, with no
            /// property manager call and no change notification.
            /// </summary>
            public int PrecisionDigits
            {
                get { return digitPrecision; }
                set { this.digitPrecision = value; }
            }

            /// <summary>
            /// Stored directly like PrecisionDigits, with no change notification.
            /// </summary>
            public double Epsilon
            {
                get { return epsilon; }
                set { this.epsilon = value; }
            }
        }
    }
}
