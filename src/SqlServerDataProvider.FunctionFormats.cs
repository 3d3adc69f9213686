/*
 * Supplies SQL Server text fragments for expression operations, mostly as format templates whose
 * {0}, {1} and {2} slots take operand SQL, along with helpers that write select-list items,
 * grouping keys and ORDER BY terms for data fields. The date comparisons use DateDiff, which
 * counts calendar boundaries crossed rather than elapsed time. The nested column descriptor reads
 * a column's value out of several row shapes, using either its column index or its data ordinal,
 * and reports database nulls as null.
 */
using System;
using System.Collections.Generic;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
    public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>, IRandomAccessDataProvider, IDataProvider, IIndexableEnumerable, System.Collections.IEnumerable
    {
        /// <summary>
        /// This is an instance method because the trailing collation clause comes from
        /// GetCollationClause for this expression. The leading '%' wildcard is concatenated in SQL,
        /// so {1} matches only at the end of {0}.
        /// </summary>
        private string FormatEndsWith(OperationBase expression)
        {
            return "{0} like '%'+{1} " + GetCollationClause(expression);
        }

        /// <summary>
        /// DateDiff(year) counts year boundaries, so 2023-12-31 and 2024-01-01 give 1 and fail this
        /// test although they are a day apart, while any two dates in one calendar year give 0.
        /// </summary>
        private static string FormatSameYear(OperationBase expression)
        {
            return "DateDiff(year, {0}, {1}) = 0";
        }

        private static string FormatSameMonth(OperationBase expression)
        {
            return "DateDiff(month, {0}, {1}) = 0";
        }

        private static string FormatSameWeek(OperationBase expression)
        {
            // Week boundaries follow SQL Server's week counting, so two dates a day apart can fall
            // in different weeks.
            return "DateDiff(week, {0}, {1}) = 0";
        }

        private static string FormatSameDay(OperationBase expression)
        {
            return "DateDiff(day, {0}, {1}) = 0";
        }

        /// <summary>
        /// This test has no abs, unlike the minute and hour tests below. It holds only when {1} is
        /// on the same calendar day as {0} or on the next one; a {1} a day earlier gives -1 and
        /// fails.
        /// </summary>
        private static string FormatWithinOneDay(OperationBase expression)
        {
            return "DateDiff(day, {0}, {1}) between 0 and 1";
        }

        private static string FormatSameHour(OperationBase expression)
        {
            return "DateDiff(hour, {0}, {1}) = 0";
        }

        private static string FormatSameQuarter(OperationBase expression)
        {
            return "DateDiff(quarter, {0}, {1}) = 0";
        }

        /// <summary>
        /// abs makes the order of the two values irrelevant. Because minute boundaries are counted,
        /// 10:00:59 and 10:01:00 give 1, and so do 10:00:00 and 10:01:59, which are almost two
        /// minutes apart.
        /// </summary>
        private static string FormatWithinOneMinute(OperationBase expression)
        {
            return "abs(DateDiff(minute, {0}, {1})) <= 1";
        }

        private static string FormatWithinFiveMinutes(OperationBase expression)
        {
            return "abs(DateDiff(minute, {0}, {1})) <= 5";
        }

        private static string FormatWithinTenMinutes(OperationBase expression)
        {
            return "abs(DateDiff(minute, {0}, {1})) <= 10";
        }

        private static string FormatWithinFifteenMinutes(OperationBase expression)
        {
            return "abs(DateDiff(minute, {0}, {1})) <= 15";
        }

        private static string FormatWithinThirtyMinutes(OperationBase expression)
        {
            return "abs(DateDiff(minute, {0}, {1})) <= 30";
        }

        /// <summary>
        /// Hour boundaries are counted, so 10:00 and 11:59 pass with a difference of 1.
        /// </summary>
        private static string FormatWithinOneHour(OperationBase expression)
        {
            return "abs(DateDiff(hour, {0}, {1})) <= 1";
        }

        private static string FormatWithinTwelveHours(OperationBase expression)
        {
            return "abs(DateDiff(hour, {0}, {1})) <= 12";
        }

        /// <summary>
        /// The weekday number depends on the session's DATEFIRST setting, so the same date can
        /// yield different values on differently configured connections.
        /// </summary>
        private static string FormatWeekday(OperationBase expression)
        {
            return "datepart(dw, {0})";
        }

        private static string FormatDayOfMonth(OperationBase expression)
        {
            return "datepart(day, {0})";
        }

        private static string FormatMonthPart(OperationBase expression)
        {
            return "datepart(month, {0})";
        }

        private static string FormatYearPart(OperationBase expression)
        {
            return "datepart(year, {0})";
        }

        /// <summary>
        /// dateadd(dd, 1 - day(d), d) moves a date back to the first of its month; for example, the
        /// 15th shifts by -14 days. The week number of that first day is subtracted and 1 added, so
        /// a date two weeks after the week holding the 1st gives 3.
        /// </summary>
        private static string FormatWeekOfMonth(OperationBase expression)
        {
            return "datepart(week,{0}) - datepart(week,dateadd(dd,1 -day({0}),{0})) + 1";
        }

        /// <summary>
        /// Converting a datetime to float yields a fractional day count, which is then multiplied
        /// by the literal factor appended to the string.
        /// </summary>
        private static string FormatDateAsFloat(OperationBase expression)
        {
            return "convert(float,convert(datetime,{0}))*" + 864000000000L;
        }

        /// <summary>
        /// Keeps only the time of day, and converting back to datetime places it on the base date
        /// 1900-01-01.
        /// </summary>
        private static string FormatTimePart(OperationBase expression)
        {
            return "convert(datetime,convert(time,{0}))";
        }

        /// <summary>
        /// Drops the time of day, giving the date at midnight.
        /// </summary>
        private static string FormatDatePart(OperationBase expression)
        {
            return "convert(datetime,convert(date,{0}))";
        }

        /// <summary>
        /// The three slots are the condition, the value when it is true, and the value otherwise.
        /// </summary>
        private static string FormatCaseWhen(OperationBase expression)
        {
            return "case when {0} then {1} else {2} end";
        }

        private static string FormatFloor(OperationBase expression)
        {
            return "Floor({0})";
        }

        /// <summary>
        /// {1} is the number of decimal places SQL Server rounds to.
        /// </summary>
        private static string FormatRound(OperationBase expression)
        {
            return "Round({0},{1})";
        }

        private static string FormatCeiling(OperationBase expression)
        {
            return "ceiling({0})";
        }

        private static string PassThroughText(string text)
        {
            return text;
        }

        /// <summary>
        /// A count field selects the constant 1 aliased with the field's ID, so every row carries
        /// the value 1 under that name. Every other field selects its bracketed data path.
        /// </summary>
        private static string FormatSelectItem(DataField field)
        {
            if (field is CountDataField)
            {
                return string.Format("1 as [{0}]", field.ID);
            }

            return string.Format("[{0}]", field.DataPath);
        }

        /// <summary>
        /// Unpacks a dictionary entry into the field and grouping arguments of FormatGroupKey.
        /// </summary>
        private string FormatGroupingPair(KeyValuePair<DataField, TreeGroupingExpression> level)
        {
            return FormatGroupKey(level.Key, level.Value);
        }

        private static string FormatColumnName(DataField field)
        {
            return string.Format("[{0}]", field.DataPath);
        }

        private string ResolveFieldExpression(DataField field)
        {
            TreeGroupingExpression level = default(TreeGroupingExpression);
            // Ascending adds no suffix, since SQL Server orders ascending by default.
            string direction = field.SortDirection == SortDirection.Descending ? " DESC" : string.Empty;

            // The stored grouping tree replaces the raw path only when it contains no first
            // operand. Otherwise the plain column path is used. Either is ordered in the field's
            // direction, as the records are sorted in memory.
            if (GroupingExpressions.TryGetValue(field, out level) && !ContainsFirstOperand(level.Tree))
            {
                return Format(level.Tree) + direction;
            }

            // For example, a descending field with path Name gives "[Name] DESC".
            return string.Format("[{0}]{1}", field.DataPath, direction);
        }

        private sealed partial class ColumnDescriptor : TypedPropertyDescriptor, IDataBoundPropertyDescriptor
        {
            private bool isReadOnly;
            /// <summary>
            /// The column index is used for row objects and plain arrays, while the data ordinal is
            /// used for columnar data groups.
            /// </summary>
            private int columnIndex;
            private int dataOrdinal;
            private bool isPrimaryKey;
            private bool isHidden;

            /// <summary>
            /// Both positions start equal to index, and the setters let them diverge later.
            /// </summary>
            public ColumnDescriptor(string name, int index, System.Type type, bool isReadOnly)
                : base(name, type)
            {
                this.isReadOnly = isReadOnly;
                SetColumnIndex(index);
                SetDataOrdinal(index);
            }

            /// <summary>
            /// Checks the instance against each row shape in turn. Group, lookup and node rows and
            /// plain object arrays are read by column index, a columnar data group by data ordinal,
            /// and any other instance yields null.
            /// </summary>
            private object ResolveValue(object instance)
            {
                GroupRow groupRow = instance as GroupRow;
                if (groupRow != null)
                {
                    return groupRow.GetValues()[GetColumnIndex()];
                }

                LookupRow lookupRow = instance as LookupRow;
                if (lookupRow != null)
                {
                    return lookupRow.GetValue(GetColumnIndex());
                }

                NodeRow nodeRow = instance as NodeRow;
                if (nodeRow != null)
                {
                    return nodeRow.GetValues()[GetColumnIndex()];
                }

                object[] values = instance as object[];
                if (values != null)
                {
                    return values[GetColumnIndex()];
                }

                IColumnarDataGroup group = instance as IColumnarDataGroup;
                if (group != null)
                {
                    return group.GetData(GetDataOrdinal());
                }

                return null;
            }

            public override bool IsReadOnly
            {
                get
                {
                    return this.isReadOnly;
                }
            }

            public int GetColumnIndex()
            {
                return this.columnIndex;
            }

            public void SetColumnIndex(int value)
            {
                this.columnIndex = value;
            }

            public int GetDataOrdinal()
            {
                return this.dataOrdinal;
            }

            public void SetDataOrdinal(int value)
            {
                this.dataOrdinal = value;
            }

            /// <summary>
            /// DBNull coming from any row shape is reported as null.
            /// </summary>
            public override object GetValue(object instance)
            {
                object value = ResolveValue(instance);
                if (value is DBNull)
                {
                    return null;
                }

                return value;
            }

            /// <summary>
            /// This is exposed only through the interface and stays false until SetPrimaryKey is
            /// called.
            /// </summary>
            bool IDataBoundPropertyDescriptor.IsPrimaryKey
            {
                get
                {
                    return isPrimaryKey;
                }
            }

            public void SetPrimaryKey(bool value)
            {
                this.isPrimaryKey = value;
            }
        }
    }
}
