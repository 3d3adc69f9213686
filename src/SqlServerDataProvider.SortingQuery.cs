/*
 * Builds the SQL Server text that sorts and groups a data source's select command. NewQuery picks
 * the grouped or plain query and appends an order by clause, whose terms come from SortingString:
 * sorting fields first, then the global sorting expression and the grouping fields, each kept
 * once. Expression trees become SQL through FormatOperand, with UseAggregationFunction on only
 * around that call when grouping is active.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;

#endregion

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Provides the data provider that works with a Microsoft SQL Server database.
	/// </summary>
	public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>
	{
		#region Methods

		/// <summary>
		/// Walks the operand tree depth first: a node whose ID is in OperationFormats counts only
		/// if every child does, a data field always counts, any other node only if it is a leaf,
		/// and null never.
		/// </summary>
		private bool IsOperandSupported(IOperand operand, List<DataField> fields)
		{
			if (operand == null)
			{
				return false;
			}
			if (OperationFormats.ContainsKey(operand.ID))
			{
				IOperand[] children = operand.Children;
				for (int i = 0; i < children.Length; i++)
				{
					IOperand child = children[i];
					if (!IsOperandSupported(child, fields))
					{
						return false;
					}
				}
				return true;
			}
			else if (operand is DataFieldBase)
			{
				return true;
			}
			return operand is ILeafOperand;
		}

		#endregion
	}

	partial class SqlServerDataProvider
	{
		#region Indirect Methods

		private string BuildSortTerm(DataField field)
		{
			string term;
			// A grouping field with an expression is referred to by its key alias at its list
			// position, so index 2 gives key2.
			int keyIndex = GroupingFieldsWithExpression.IndexOf(field);
			if (keyIndex == -1)
			{
				TreeDataFieldSortingExpression sortingExpression = field.SortingExpression as TreeDataFieldSortingExpression;
				if (sortingExpression != null)
				{
					// Aggregation is switched on only while this tree is formatted, so later
					// formatting is unaffected.
					UseAggregationFunction = HasGrouping;
					term = FormatOperand(sortingExpression.Tree);
					UseAggregationFunction = false;
				}
				else if ((HasGrouping == false) || (GroupingFieldsWithoutExpression.Contains(field)))
				{
					term = string.Format("[{0}]", field.DataPath);
				}
				else
				{
					// When grouping, a field that is not itself grouped is sorted by an aggregate
					// of its values.
					term = FormatAggregate(field);
				}
			}
			else
			{
				term = string.Format("key{0}", keyIndex);
			}
			if (field.SortDirection == SortDirection.Descending)
			{
				return string.Format("{0} {1}", term, "DESC");
			}
			return term;
		}
		private string FormatOperand(IOperand operand)
		{
			IOperand<bool> condition = operand as IOperand<bool>;
			if (condition != null)
			{
				// A boolean condition becomes 1 when true and 0 when false, so it can serve as a
				// sort term.
				NumericCondition numericCondition = new NumericCondition();
				numericCondition.TestCondition = condition;
				numericCondition.TrueExpression = (NumericLeaf)1d;
				numericCondition.FalseExpression = (NumericLeaf)0d;
				operand = numericCondition;
			}
			return Format(operand);
		}
		private string SortingString
		{
			get
			{
				// GroupingText caches the result; once set, later reads return it without
				// rebuilding.
				if (GroupingText == null)
				{
					List<string> terms = GetSortingFieldNames();
					string sortingExpression = BuildSortingExpression();
					if (!terms.Contains(sortingExpression))
					{
						terms.Add(sortingExpression);
					}
					// With non-constant grouping, grouping fields follow the other terms, each
					// with DESC when descending and skipped if the same text is already present.
					if ((HasGrouping == true) && (ConstantGrouping == false))
					{
						foreach (DataField groupingField in GroupingFields)
						{
							string term = FormatGroupField(groupingField);
							if (groupingField.SortDirection == SortDirection.Descending)
							{
								term = string.Format("{0} {1}", term, "DESC");
							}
							if (!terms.Contains(term))
							{
								terms.Add(term);
							}
						}
					}
					if (quotedNameCache == null)
					{
						quotedNameCache = new DataFieldList<string>(PassThroughText);
					}
					GroupingText = JoinWithComma(terms, quotedNameCache);
					return GroupingText;
				}
				else
				{
					return GroupingText;
				}
			}
		}
		private List<string> GetSortingFieldNames()
		{
			List<string> names = new List<string>();
			IEnumerable<DataField> sortingFields = SortingFields;
			if (sortingFields == null)
			{
				return names;
			}
			foreach (DataField field in sortingFields)
			{
				// Without grouping, count fields are skipped; equal terms are kept once, in
				// first-seen order.
				if ((field is CountDataField) && (HasGrouping == false))
				{
					continue;
				}
				string term = BuildSortTerm(field);
				if (names.Contains(term))
				{
					continue;
				}
				names.Add(term);
			}
			return names;
		}
		private string BuildSortingExpression()
		{
			IOperand tree = null;
			if (SortingExpression != null)
			{
				tree = SortingExpression.Tree;
			}
			if (tree == null)
			{
				// No sorting expression or no tree yields an empty string.
				return string.Empty;
			}
			UseAggregationFunction = HasGrouping;
			string result = FormatOperand(tree);
			UseAggregationFunction = false;
			return result;
		}
		private string NewQuery
		{
			get
			{
				System.Data.IDbCommand selectCommand = DataSource.SelectCommand;
				// Parameter numbering and field parameter names are reset before each query is
				// built.
				parameterCounter = 0;
				fieldParameterNames = null;
				if (TransformData == false)
				{
					return selectCommand.CommandText;
				}
				// Grouped and paged queries are ordered by ROW_NUMBER; only an unpaged, ungrouped
				// query uses the built sort terms.
				string sorting = "ROW_NUMBER";
				string query;
				if (HasGrouping)
				{
					query = GroupingQuery;
				}
				else
				{
					query = QueryWithoutGrouping;
					if (HasPaging == false)
					{
						sorting = SortingString;
					}
				}
				if (sorting.Length <= 0)
				{
					return query;
				}
				return string.Format("{0}{1}order by {2}", query, "\r\n", sorting);
			}
		}
		private string BuildGroupingCommandText()
		{
			StringBuilder builder = new StringBuilder();
			parameterList = new List<IDbDataParameter>();
			IEnumerable<DataField> groupingFields = GroupingFields;

			// FormattingGrouping stays true while the select list, filter and ordering are
			// formatted.
			FormattingGrouping = true;

			if (cachedFieldFilter == null)
			{
				cachedFieldFilter = new DataFieldList<DataField>(FormatSelectItem);
			}
			builder.AppendFormat("select {0}", JoinWithComma(AllFields, cachedFieldFilter));
			builder.AppendFormat("{0}from ({1}{0}) as tbl", "\r\n", DataSource.SelectCommand.CommandText);

			Dictionary<DataField, string> parameterNames = new Dictionary<DataField, string>();
			string operandTypeName = typeof(Expressions.IOperand<>).FullName;

			foreach (DataField groupingField in groupingFields)
			{
				Type valueType;
				TreeGroupingExpression groupingExpression;
				if (GroupingExpressions.TryGetValue(groupingField, out groupingExpression))
				{
					// The parameter type is the T of the IOperand<T> interface the grouping tree
					// implements; plain fields use their own type.
					valueType = groupingExpression.Tree.GetType().GetInterface(operandTypeName).GetGenericArguments()[0];
				}
				else
				{
					valueType = groupingField.Type;
				}
				System.Data.IDbDataParameter parameter = CreateTypedParameter(null, valueType);
				parameterList.Add(parameter);
				// Maps each grouping field to its @-prefixed parameter name for the where clause;
				// a field listed twice makes Add throw.
				parameterNames.Add(groupingField, string.Format("@{0}", parameter.ParameterName));
			}

			string whereClause = BuildWhereClause(parameterNames);
			if (whereClause.Length > 0)
			{
				builder.AppendFormat("{0}{1}", "\r\n", whereClause);
			}
			// A group's rows come in the order the grouping fields sort them in memory.
			builder.AppendFormat("{0}order by {1}", "\r\n", JoinWithComma(groupingFields, new DataFieldList<DataField>(ResolveFieldExpression)));
			FormattingGrouping = false;
			return builder.ToString();
		}
		#endregion
	}

}
