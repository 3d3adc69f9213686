/*
 * Builds the SQL Server text for a provider's grouped and ungrouped queries by wrapping the data
 * source's select command in derived tables aliased tbl. GroupingQuery selects all fields, a row
 * number and a count, and groups by plain columns or by computed key columns keyN. The helpers
 * format those keys, aggregates, item and group filters, and correlated top(1) subqueries for
 * "First". When paging is on, either query is wrapped in an outer select filtered by PagingString.
 * FormattingGrouping and UseAggregationFunction are set only while the matching part of the text
 * is formatted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
    public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>, IRandomAccessDataProvider, IDataProvider, IIndexableEnumerable, IEnumerable
    {
        /// <summary>
        /// Builds the grouped query text.
        /// </summary>
        private string GroupingQuery
        {
            get
            {
                string groupingBy, filter;
                string on;
                StringBuilder sb;
                IEnumerable<DataField> groupingFields;
                IEnumerable<DataField> allFields;
                GroupingContext context;

                context = new GroupingContext();
                context.Provider = this;
                sb = new StringBuilder();
                groupingFields = GroupingFields;
                var withoutExpr = GroupingFieldsWithoutExpression;
                // Set for the whole build and cleared just before returning, so formatting
                // callbacks reached from here run with it on.
                FormattingGrouping = true;
                // Paging opens an outer select here; it is closed at the end, after the having
                // clause, so PagingString can filter on the row number column.
                if (HasPaging)
                    sb.AppendFormat("select *{0}{1}from({0}{1}", "\r\n", "\t");
                allFields = AllFields;
                context.Fields = new List<DataField>();
                // Each field's select text comes from context.Selector; ROW_COUNT carries the
                // number of source rows in each group.
                sb.AppendFormat("select {0}, {1}, count(*) as [{2}]", JoinWithComma(allFields, new DataFieldList<DataField>(context.Selector)), RowNumberFieldString, "ROW_COUNT");
                groupingBy = string.Empty;
                // Rebuilt on every call so that it maps each computed key name to its field, e.g.
                // "key0" to the first entry of GroupingFieldsWithExpression.
                fieldsByName = new Dictionary<string, DataField>();
                // Computed keys need an extra derived table, because the key columns must exist
                // before Group by can name them.
                if (GroupingFieldsWithExpression.Count > 0 || ConstantGrouping)
                {
                    int i;

                    for (i = 0; i < GroupingFieldsWithExpression.Count; i++)
                    {
                        on = string.Format("key{0}", i);

                        sb.AppendFormat(",{0}", on);
                        fieldsByName.Add(on, GroupingFieldsWithExpression[i]);
                    }
                    sb.AppendFormat("{0}{1}from (select *", "\r\n", "\t");
                    if (GroupingExpressions.Count > 0)
                        sb.AppendFormat(", {0}", JoinWithComma(GroupingExpressions, new DataFieldList<KeyValuePair<DataField, TreeGroupingExpression>>(FormatGroupingPair)));
                    // The source command sits two levels deep: the inner tbl supplies raw rows,
                    // and the outer tbl adds the key columns.
                    sb.AppendFormat("{0}{1}{1}from ({2}{0}{1}) as tbl{0}) as tbl", "\r\n", "\t", DataSource.SelectCommand.CommandText);
                    groupingBy = JoinWithComma(groupingFields, new DataFieldList<DataField>(FormatGroupField));
                }
                else
                {
                    sb.AppendFormat("{0}from ({1}{0}) as tbl", "\r\n", DataSource.SelectCommand.CommandText);
                    // The plain-column formatter is created once and reused by later calls.
                    if (defaultFormatter == null)
                        defaultFormatter = new DataFieldList<DataField>(FormatColumnName);
                    groupingBy = JoinWithComma(groupingFields, defaultFormatter);
                }
                // The item filter is applied before grouping, as a where clause on source rows.
                filter = ItemFilteringString;
                if (filter.Length > 0)
                    sb.AppendFormat("{0}{1}", "\r\n", filter);
                if (groupingBy.Length > 0)
                    sb.AppendFormat("{0}Group by {1}", "\r\n", groupingBy);
                // The group filter becomes a having clause after Group by.
                if (HasGroupFilter)
                    sb.Append(GroupFilterString);
                if (HasPaging)
                {
                    sb.AppendFormat("{0}) as tbl{0}where {1}", "\r\n", PagingString);
                }
                FormattingGrouping = false;
                return sb.ToString();
            }
        }
        /// <summary>
        /// Renders one key column as "expression as [keyN]", where N is the field's position in
        /// GroupingFieldsWithExpression.
        /// </summary>
        private string FormatGroupKey(DataField field, TreeGroupingExpression e)
        {
            string on;
            NumericCondition n;
            IOperand expr;

            on = string.Concat("key", GroupingFieldsWithExpression.IndexOf(field));
            expr = e.Tree;
            // A boolean key is turned into a numeric condition giving 1 when true and 0 otherwise,
            // so that it can be selected as a value.
            if (expr is IOperand<bool>)
            {
                n = new NumericCondition();
                n.TestCondition = (IOperand<bool>)expr;
                n.TrueExpression = (NumericLeaf)1d;
                n.FalseExpression = (NumericLeaf)0d;
                expr = n;
            }
            return string.Format("{0} as [{1}]", Format(expr), on);
        }
        /// <summary>
        /// Plain grouping columns pass through under the field's ID. Other fields get their
        /// aggregate, and an empty aggregate yields an empty string rather than "as [ID]".
        /// </summary>
        private string FormatSelectColumn(DataField field)
        {
            string key;

            if (GroupingFieldsWithoutExpression.Contains(field))
            {
                return string.Format("[{0}] as [{1}]", field.DataPath, field.ID);
            }
            key = FormatAggregate(field);
            if (key.Length <= 0)
                return string.Empty;
            return string.Format("{0} as [{1}]", key, field.ID);
        }
        /// <summary>
        /// Returns the Group by term: the raw column for plain fields, the keyN alias for computed
        /// ones, and an empty string for any other field.
        /// </summary>
        private string FormatGroupField(DataField field)
        {
            string on;

            on = string.Empty;
            if (GroupingFieldsWithoutExpression.Contains(field))
            {
                on = string.Format("[{0}]", field.DataPath);
            }
            else if (GroupingExpressions.ContainsKey(field))
            {
                on = string.Format("key{0}", GroupingFieldsWithExpression.IndexOf(field));
            }
            return on;
        }
        private string FormatAggregate(DataField field)
        {
            string key, dt;

            // First always needs an ordered subquery. Last is never pushed (ApplyGroupping refuses
            // it). All other methods map through AggregateNames, and unknown ones throw.
            if (field is CountDataField)
                return string.Format("count(*)");
            dt = field.AggregationMethod.Key;
            if (dt == "First")
                return BuildTopValueSubquery(field);
            // For example, if AggregateNames mapped the key to "sum", a field with DataPath Amount
            // would give sum([Amount]).
            if (AggregateNames.TryGetValue(dt, out key))
                return string.Format("{0}([{1}])", key, field.DataPath);
            throw new NotSupportedException(string.Format(Resources.AggregationMethodNotSupported, dt, field.DataPath));
        }
        /// <summary>
        /// Builds a correlated subquery that re-reads the source and returns the first value of the
        /// field within the current group.
        /// </summary>
        private string BuildTopValueSubquery(DataField field)
        {
            Dictionary<DataField, string> agrFields;
            Dictionary<DataField, TreeGroupingExpression> formatExpr;
            StringBuilder sb, q;
            int i;
            string sort;
            string expression;
            string tableField;
            string tableAlias;

            sb = new StringBuilder();
            // The inner source is aliased tbl11 so that tbl in the where clause still refers to
            // the outer grouped row.
            sb.AppendFormat("(select top(1) [{0}] from ({1}) as tbl11 ", field.DataPath, DataSource.SelectCommand.CommandText);
            formatExpr = GroupingExpressions;
            agrFields = new Dictionary<DataField, string>();
            q = new StringBuilder();
            foreach (DataField param in GroupingFields)
            {
                // Computed keys are matched by their outer tbl.[keyN] column, and plain fields by
                // tbl.[DataPath]; each pair goes into agrFields for the where clause.
                i = GroupingFieldsWithExpression.IndexOf(param);
                if (i != -1)
                {
                    tableField = string.Format("tbl.[key{0}]", i);
                    // The key's own sort direction carries into the order by, so "First" follows
                    // the same ordering as the groups.
                    if (param.SortDirection == SortDirection.Descending)
                        sort = "DESC";
                    else
                        sort = string.Empty;
                    expression = Format(formatExpr[param].Tree);
                    q.AppendFormat("{0} {1},", expression, sort);
                    tableAlias = string.Format("[{0}]", param.DataPath);
                    // When the key takes its origin from the data, the records are sorted by the
                    // raw column in memory, so it is added as a further ordering term in the same
                    // direction; other keys keep the source order within a group.
                    if (ContainsFirstOperand(formatExpr[param].Tree))
                        q.AppendFormat("[{0}] {1},", param.DataPath, sort);
                }
                else
                {
                    tableField = string.Format("tbl.[{0}]", param.DataPath);
                    q.AppendFormat("[{0}],", param.DataPath);
                }
                agrFields.Add(param, tableField);
            }
            // Drops the trailing comma of the last order term; this assumes at least one grouping
            // field was added.
            q.Length -= 1;
            sb.Append(BuildWhereClause(agrFields));
            sb.AppendFormat("{0}order by {1}", "\r\n", q);
            sb.Append(')');
            return sb.ToString();
        }
        /// <summary>
        /// Builds the where clause that ties the subquery's rows to the current group, starting
        /// with the item filter when there is one.
        /// </summary>
        private string BuildWhereClause(Dictionary<DataField, string> fields)
        {
            bool hasFields, hasExpressions;
            string andOr;
            StringBuilder sb;
            FilterContext context;

            context = new FilterContext();
            context.KeyColumns = fields;
            context.Owner = this;
            sb = new StringBuilder();
            hasFields = GroupingFieldsWithoutExpression.Count > 0;
            hasExpressions = GroupingExpressions != null && GroupingExpressions.Count > 0;
            andOr = "where";
            // The item filter text already begins with "where", so later conditions are joined
            // with "and".
            if (ItemLevelFiltering != null)
            {
                sb.Append(ItemFilteringString);
                andOr = "and";
            }
            if (hasFields)
            {
                // context.Selector uses KeyColumns to compare each grouping field with its outer
                // tbl column.
                sb.AppendFormat(" {0} {1}", andOr, JoinWithSeparator(GroupingFieldsWithoutExpression, " and ", new DataFieldList<DataField>(context.Selector)));
                andOr = "and";
            }
            if (hasExpressions)
            {
                sb.AppendFormat(" {0} {1}", andOr, JoinWithSeparator(GroupingExpressions, " and ", new DataFieldList<KeyValuePair<DataField, TreeGroupingExpression>>(context.Selector)));
            }
            return sb.ToString();
        }
        private string ItemFilteringString
        {
            get
            {
                ITreeFilteringCondition con;
                IOperand op;

                // The result is cached in SortingSql, and an empty string is cached when there is
                // no item filter, so later reads skip formatting.
                if (SortingSql == null)
                {
                    con = ItemLevelFiltering;
                    if (con != null)
                    {
                        // The tree is detached from its parent while it is formatted, then the
                        // parent is restored, so the condition is formatted as a tree of its own.
                        op = con.Tree.Parent;
                        con.Tree.Parent = null;
                        SortingSql = string.Format("where {0}", Format((IOperand)con.Tree));
                        con.Tree.Parent = op;
                        return SortingSql;
                    }
                    SortingSql = string.Empty;
                }
                return SortingSql;
            }
        }
        private string GroupFilterString
        {
            get
            {
                ITreeFilteringCondition con;
                string s;

                con = GroupLevelFiltering;
                if (con == null)
                    return string.Empty;
                // The flag is on only around formatting the having condition.
                UseAggregationFunction = true;
                s = string.Format("{0}having {1} ", "\r\n", Format((IOperand)con.Tree));
                UseAggregationFunction = false;
                return s;
            }
        }
        /// <summary>
        /// Builds a three-way numeric value: 1 when the operand holds, 0 when its negation holds,
        /// and null when neither test succeeds, as with SQL comparisons against NULL.
        /// </summary>
        public NumericCondition GetNumericCondition(IOperand<bool> operand)
        {
            NumericCondition n;

            n = new NumericCondition();
            n.TestCondition = operand;
            n.TrueExpression = (NumericLeaf)1d;
            var n2 = new NumericCondition();
            n2.TestCondition = new Expressions.Not(operand);
            n2.TrueExpression = (NumericLeaf)0d;
            n2.FalseExpression = new NumericLeaf() { Value = null };
            n.FalseExpression = n2;
            return n;
        }

        /// <summary>
        /// Builds the query without grouping: the source rows filtered by the item filter, with the
        /// paging wrapper when paging is on.
        /// </summary>
        private string QueryWithoutGrouping
        {
            get
            {
                string query;
                StringBuilder sb;

                sb = new StringBuilder();

                sb.AppendFormat("select *{0}", "\r\n");
                if (HasPaging)
                {
                    // With paging, the row number is added in an inner select so that the outer
                    // where can filter on it.
                    sb.AppendFormat("from ({0}{1}select *, {2}{0}{1}", "\r\n", "\t", RowNumberFieldString);
                }
                sb.AppendFormat("from({2}{0}{1}) as tbl", "\r\n", "\t", DataSource.SelectCommand.CommandText);
                query = ItemFilteringString;
                if (query.Length > 0)
                    sb.AppendFormat("{0}{1}", "\r\n", query);
                if (HasPaging)
                {
                    sb.AppendFormat("{0}) as tbl{0}where {1}", "\r\n", PagingString);
                }
                return sb.ToString();
            }
        }
    }
}
