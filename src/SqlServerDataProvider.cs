/*
 * Turns sorting, grouping and filter requests into stored query state for a SQL Server data
 * adapter. Each Apply method clears its previous state, checks the supplied expression trees with
 * EvaluateCondition against the full field list, and stores them only if they are accepted. It
 * returns whether the request was applied. isFilteringDirty is only ever OR-ed here, with whether
 * state existed before or exists now. Group-level filtering depends on HasGrouping, so grouping
 * has to be applied before it.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data {
	public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>, IRandomAccessDataProvider {
		/// <summary>
		/// Function names kept as constants; the two collations below differ only in case
		/// sensitivity (CI versus CS).
		/// </summary>
		const string RowNumberFunction = "ROW_NUMBER";
		const string RowCountFunction = "ROW_COUNT";

		const string DescendingOrder = "DESC";
		/// <summary>
		/// Format string with one placeholder that takes the missing operation ID.
		/// </summary>
		const string OperationNotFoundMessage = "Operation ID '{0}' was not found";
		const string IsHiddenColumn = "IsHidden";
		const string IsKeyColumn = "IsKey";
		const string AllowDBNullColumn = "AllowDBNull";
		const string ColumnNameColumn = "ColumnName";
		const string DataTypeColumn = "DataType";
		const string IsReadOnlyColumn = "IsReadOnly";
		const string CollateCaseInsensitive = "COLLATE SQL_Latin1_General_CP1_CI_AS";
		const string CollateCaseSensitive = "COLLATE SQL_Latin1_General_CP1_CS_AS";
		const string QuoteMark = "'";
		const string NullKeyword = "Null";
		const string AverageName = "Average";
		const string SumName = "Sum";
		const string MinName = "Min";
		const string MaxName = "Max";
		const string FirstName = "First";
		const string LastName = "Last";
		const string NewLine = "\r\n";
		public const string TAB = "\t";

		/// <summary>
		/// Gets each accepted ApplyGroupping call's fields added to it, while the with- and
		/// without-expression lists are cleared and refilled on every call.
		/// </summary>
		List<DataField> GroupingFields = new List<DataField>();
		List<DataField> GroupingFieldsWithoutExpression = new List<DataField>();
		List<DataField> GroupingFieldsWithExpression = new List<DataField>();
		Dictionary<string, string> AggregateNames = new Dictionary<string, string>();
		string GroupingText;
		Dictionary<string, DataField> fieldsByName = new Dictionary<string, DataField>();
		List<DataField> GroupingFieldsSnapshot;
		string commandText;
		List<IDbDataParameter> parameterList = new List<IDbDataParameter>();

		string SortingSql;
		List<object> CachedValues;
		IDataReader Reader;
		ItemProperties CachedItemProperties;
		Dictionary<string, IDbDataParameter> fieldParameterNames = new Dictionary<string, IDbDataParameter>();

		int parameterCounter;
		bool isInitialized;
		IDbDataAdapter DataSource;

		ItemProperties Properties;
		ITreeFilteringCondition ItemLevelFiltering;
		ITreeFilteringCondition GroupLevelFiltering;
		TreeSortingExpressionBase SortingExpression;
		/// <summary>
		/// Replaced as a whole with a new dictionary when grouping is accepted, so it holds only
		/// expressions from fields that passed validation.
		/// </summary>
		Dictionary<DataField, TreeGroupingExpression> GroupingExpressions = new Dictionary<DataField, TreeGroupingExpression>();
		bool HasGrouping;
		IIndexableEnumerable<DataField> AllFields;
		List<DataField> SortingFields;
		int? StartIndex;
		int? PageCount;
		Dictionary<string, OperationFormat> OperationFormats = new Dictionary<string, OperationFormat>();


		/// <summary>
		/// Set when any grouped field has constant group membership; such fields go into neither
		/// grouping list.
		/// </summary>
		bool ConstantGrouping;
		/// <summary>
		/// Starts true in the constructor and is only ever OR-ed afterwards, so the Apply methods
		/// can set it but never clear it.
		/// </summary>
		bool isFilteringDirty;

		private SqlServerDataProvider(IDbDataAdapter adapter) {
			DataSource = adapter;
			isFilteringDirty = true;
			
			InitializeAggregateNames();
			InitializeOperationFormats();
		}

		bool IQueryableDataProvider.ApplySorting(IIndexableEnumerable<DataField> fields, ISortingExpression sortingExpression, IIndexableEnumerable<DataField> allFields) {
			// Taken before the reset, so removing an existing sort still marks the state dirty
			// even when the new request is rejected.
			bool wasSorted = SortingFields != null || SortingExpression != null;
			SortingFields = null;
			SortingExpression = null;
			bool applied = false;
			// A null or empty field list counts as applied; SortingFields then stays null if the
			// list itself is null.
			if (fields == null || fields.Count == 0) {
				applied = true;
			} else if (ContainsAllFields((IEnumerable<DataField>)fields, (IEnumerable<DataField>)allFields)) {
				applied = true;
				foreach (DataField field in (IEnumerable<DataField>)fields) {
					IDataFieldSortingExpression fieldSorting = field.SortingExpression;
					if (fieldSorting == null)
						continue;
					TreeDataFieldSortingExpression treeSorting = fieldSorting as TreeDataFieldSortingExpression;
					if (treeSorting == null || !EvaluateCondition(treeSorting.Tree, allFields)) {
						applied = false;
						break;
					}
				}
			}
			if (applied) {
				TreeSortingExpressionBase treeExpression = sortingExpression as TreeSortingExpressionBase;
				IOperand tree = treeExpression == null ? null : treeExpression.Tree;
				// A null sorting expression is accepted, so SortingExpression ends up null
				// while the field list is still stored.
				if (sortingExpression == null || EvaluateCondition(tree, allFields)) {
					if (fields != null)
						SortingFields = new List<DataField>((IEnumerable<DataField>)fields);
					SortingExpression = treeExpression;
				} else {
					applied = false;
				}
			}
			// Example: sorted before and rejected now gives wasSorted true, so the flag is set.
			// Unsorted before and rejected now leaves it unchanged.
			isFilteringDirty |= wasSorted || applied;
			return applied;
		}

		bool IQueryableDataProvider.ApplyGroupping(IIndexableEnumerable<DataField> groupingFields, IIndexableEnumerable<DataField> allFields) {
			InitializeReader();
			bool applied = false;
			bool hadGrouping = HasGrouping;
			// Reset before validation, so a rejected request leaves no split grouping lists and a
			// null AllFields.
			ConstantGrouping = false;
			GroupingFieldsWithExpression.Clear();
			GroupingFieldsWithoutExpression.Clear();
			AllFields = null;
			if (ContainsAllFields((IEnumerable<DataField>)groupingFields, (IEnumerable<DataField>)allFields)) {
				List<DataField> withoutExpression = new List<DataField>();
				List<DataField> withExpression = new List<DataField>();
				Dictionary<DataField, TreeGroupingExpression> expressions = new Dictionary<DataField, TreeGroupingExpression>();
				// Copied into a list so each field in allFields can be tested for membership with
				// Contains.
				List<DataField> grouped = new List<DataField>((IEnumerable<DataField>)groupingFields);
				applied = true;
				// Loops over all fields rather than only the grouped ones, because non-grouped
				// fields must also pass the aggregation check further down.
				foreach (DataField field in (IEnumerable<DataField>)allFields) {
					if (grouped.Contains(field)) {
						DataField.IGroupMembership membership = field.GroupMembership;
						if (membership is DataField.IConstantGrouping) {
							ConstantGrouping = true;
							continue;
						}
						bool supported;
						IGroupingExpression expression = membership.GetGroupExpression(allFields, field.SortDirection, out supported);
						if (!supported) {
							applied = false;
							break;
						}
						// A grouped field whose membership gives no expression is grouped by its
						// plain column.
						if (expression == null) {
							withoutExpression.Add(field);
							continue;
						}
						TreeGroupingExpression treeExpression = expression as TreeGroupingExpression;
						// A field grouped by an expression needs a tree expression that
						// EvaluateCondition accepts and a valid aggregation method. Any one
						// failure rejects the whole grouping.
						if (treeExpression == null || !EvaluateCondition(treeExpression.Tree, allFields) || !IsValidAggregation(field.AggregationMethod)) {
							applied = false;
							break;
						}
						expressions.Add(field, treeExpression);
						withExpression.Add(field);
					} else if (!IsValidAggregation(field.AggregationMethod)) {
						applied = false;
						break;
					}
				}
				if (applied) {
					GroupingFieldsWithoutExpression.AddRange(withoutExpression);
					GroupingFieldsWithExpression.AddRange(withExpression);
					GroupingExpressions = expressions;
					// Appended rather than replaced, so GroupingFields keeps the grouping fields from
					// every accepted call.
					GroupingFields.AddRange((IEnumerable<DataField>)groupingFields);
					AllFields = allFields;
				}
			}
			// Set after the loop, so BindPropertyDescriptors below already sees the final grouping
			// result.
			HasGrouping = applied;
			isFilteringDirty |= hadGrouping || applied;
			// Runs whether grouping was accepted or not, so column indexes are recounted either
			// way.
			BindPropertyDescriptors(allFields);
			return applied;
		}

		/// <summary>
		/// Links each field to its result column, looking it up by ID first and then by DataPath. A
		/// field with no match gets null descriptors. Under grouping, where the select lists the
		/// fields in order, column indexes count only matched ColumnDescriptors, while the data
		/// ordinal is the field's position in the list. Example: if the field at position 1 has no
		/// match, the field at position 2 gets column index 1 and data ordinal 2. Otherwise the
		/// column index stays the column's position in the source's select.
		/// </summary>
		private void BindPropertyDescriptors(IIndexableEnumerable<DataField> fields) {
			ItemProperties properties = GetItemProperties();
			int columnIndex = 0;
			for (int i = 0; i < fields.Count; i++) {
				DataField field = fields[i];
				PropertyDescriptor descriptor = properties.Find(field.ID, true);
				if (descriptor == null)
					descriptor = properties.Find(field.DataPath, true);
				if (descriptor == null) {
					field.PropertyDescriptors = null;
					continue;
				}
				ColumnDescriptor column = descriptor as ColumnDescriptor;
				if (column != null) {
					// Only under grouping does the column index follow the count of matched
					// fields; otherwise the index set earlier is kept.
					if (HasGrouping)
						column.SetColumnIndex(columnIndex++);
					column.SetDataOrdinal(i);
				}
				field.PropertyDescriptors = new PropertyDescriptor[] { descriptor };
			}
		}

		/// <summary>
		/// Calls InitializeReader first, as grouping and group-level filtering do.
		/// </summary>
		bool IQueryableDataProvider.ApplyItemLevelFiltering(IFilteringCondition filter, IIndexableEnumerable<DataField> allFields) {
			InitializeReader();
			bool applied = false;
			bool wasFiltered = ItemLevelFiltering != null;
			ItemLevelFiltering = null;
			// A filter that is null or not a tree condition clears any existing filter and returns
			// false.
			ITreeFilteringCondition condition = filter as ITreeFilteringCondition;
			IOperand tree = condition == null ? null : condition.Tree;
			if (tree != null && EvaluateCondition(tree, allFields)) {
				ItemLevelFiltering = condition;
				applied = true;
			}
			// Example: filtered before and now passed null gives wasFiltered true, so the state is
			// marked dirty even though false is returned.
			isFilteringDirty |= wasFiltered || applied;
			return applied;
		}

		bool IQueryableDataProvider.ApplyGroupLevelFiltering(IFilteringCondition filter, IIndexableEnumerable<DataField> allFields) {
			InitializeReader();
			bool applied = false;
			bool wasFiltered = GroupLevelFiltering != null;
			GroupLevelFiltering = null;
			ITreeFilteringCondition condition = filter as ITreeFilteringCondition;
			// Group-level filtering needs grouping present (HasGrouping); without it the
			// filter is rejected even when its expression is valid.
			if (HasGrouping && condition != null && EvaluateCondition(condition.Tree, allFields)) {
				GroupLevelFiltering = condition;
				applied = true;
			}
			// Dropping an earlier group filter marks the state dirty, also when grouping has since
			// been removed.
			isFilteringDirty |= wasFiltered || applied;
			return applied;
		}
	}
}
