/*
 * Runs the select query into a data reader and clears per-query settings, turns a reader's schema
 * table into property descriptors, and fills the lookup tables that map aggregate and operation
 * names to SQL. OpenDataReader executes the command and then calls ResetQueryState, which saves
 * the grouping fields and clears sorting, grouping, filtering and paging so the next query starts
 * from nothing. ReadItemProperties reads the schema through BuildPropertyDescriptors and caches
 * the result only while TransformData is false.
 */
namespace SysaVo.WinForms.Data
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Linq;
	using Expressions;
	using Internal;

	public sealed partial class SqlServerDataProvider
		: IQueryableDataProvider,
		  IUpdateableDataProvider,
		  IFormatter<string>
	{
		/// <summary>
		/// The command is built before the connection is opened. Any reader still open is closed
		/// first so the connection is free to run the new command.
		/// </summary>
		private void OpenDataReader()
		{
			IDbConnection connection = DataSource.SelectCommand.Connection;
			IDbCommand command = CreateSelectCommand(connection);
			if (connection.State != ConnectionState.Open)
				connection.Open();
			if (Reader != null && !Reader.IsClosed)
				Reader.Close();
			Reader = command.ExecuteReader();
			// This runs after ExecuteReader, so the grouping, sorting and paging settings used to
			// build the command are cleared only once it has run. Passing false keeps the reader
			// just opened.
			ResetQueryState(false);
		}
		
		/// <summary>
		/// With cleanup true, the current reader and cached values are also dropped. The grouping
		/// branch must run before the clears below, because BuildGroupingCommandText still needs
		/// the grouping state.
		/// </summary>
		private void ResetQueryState(bool cleanup)
		{
			if (cleanup)
				InitializeReader();
			if (HasGrouping)
			{
				// The fields are copied because GroupingFields.Clear() further down would
				// otherwise empty the saved list as well.
				GroupingFieldsSnapshot = new List<DataField>();
				GroupingFieldsSnapshot.AddRange(GroupingFields);
				commandText = BuildGroupingCommandText();
			}
			else
				GroupingFieldsSnapshot = null;
			SortingFields = null;
			SortingExpression = null;
			GroupingFields.Clear();
			GroupingFieldsWithExpression.Clear();
			GroupingFieldsWithoutExpression.Clear();
			ConstantGrouping = false;
			HasGrouping = false;
			GroupLevelFiltering = null;
			ItemLevelFiltering = null;
			GroupingText = null;
			SortingSql = null;
			StartIndex = null;
			PageCount = null;
		}
		
		/// <summary>
		/// Descriptors are rebound to AllFields only when it is set. With AllFields null, the
		/// existing bindings stay as they are.
		/// </summary>
		private void InitializeReader()
		{
			if (Reader != null && !Reader.IsClosed)
				Reader.Close();
			Reader = null;
			CachedValues = null;
			if (AllFields != null)
				BindPropertyDescriptors(AllFields);
		}
		
		/// <summary>
		/// With TransformData false, the first schema read is reused for every later call. With it
		/// true, the schema is read again each time and nothing is cached. Names already in
		/// fieldsByName are passed on so those columns are left out.
		/// </summary>
		private ItemProperties ReadItemProperties(IDbCommand command)
		{
			if (!TransformData && CachedItemProperties != null)
				return CachedItemProperties;
			
			DataTable dataTable = ReadSchemaTable(command);
			List<string> fieldNames = fieldsByName == null ? null : new List<string>(fieldsByName.Keys);
			List<PropertyDescriptor> fieldDescriptors = BuildPropertyDescriptors(dataTable, fieldNames);
			ItemProperties itemProperties
				= new ItemProperties(fieldDescriptors);
			if (!TransformData)
				CachedItemProperties = itemProperties;
			return itemProperties;
		}
		
		/// <summary>
		/// Each row of the schema table describes one result column. dataFieldIndex counts only the
		/// columns that are kept, so indexes stay dense. For example, columns A, B (hidden) and C
		/// give A index 0 and C index 1.
		/// </summary>
		internal static List<PropertyDescriptor> BuildPropertyDescriptors(DataTable dataTable, ICollection<string> fieldNames)
		{
			bool isKey, allowNull, isReadOnly;
			string columnName;
			Type columnType;
			List<PropertyDescriptor> fieldDescriptors
				= new List<PropertyDescriptor>();
			int dataFieldIndex = 0;
			// A schema table may have no IsHidden column, and reading a missing column would
			// throw, so the check is made once up front.
			bool hasHiddenColumn = dataTable.Columns.Contains("IsHidden");
			foreach (DataRow dataColumn in dataTable.Rows)
			{
				isKey = (bool)dataColumn["IsKey"];
				allowNull = (bool)dataColumn["AllowDBNull"];
				columnName = (string)dataColumn["ColumnName"];
				columnType = (Type)dataColumn["DataType"];
				isReadOnly = (bool)dataColumn["IsReadOnly"];
				// fieldNames is compared with the collection's own Contains, so the match follows
				// whatever equality that collection uses.
				if (fieldNames != null && fieldNames.Contains(columnName))
					continue;
				if (hasHiddenColumn && (bool)dataColumn["IsHidden"])
					continue;
				ColumnDescriptor descriptor = new ColumnDescriptor(columnName, dataFieldIndex, columnType, isReadOnly);
				descriptor.SetAllowNull(allowNull);
				descriptor.SetPrimaryKey(isKey);
				fieldDescriptors.Add(descriptor);
				++dataFieldIndex;
			}
			return fieldDescriptors;
		}
		
		/// <summary>
		/// Keys are the aggregate names, and values are the SQL Server function names that replace
		/// them.
		/// </summary>
		private void InitializeAggregateNames()
		{
			AggregateNames = new Dictionary<string, string>();
			AggregateNames.Add("Average", "avg");
			AggregateNames.Add("Sum", "sum");
			AggregateNames.Add("Max", "max");
			AggregateNames.Add("Min", "min");
		}
		
		/// <summary>
		/// Each operation name maps to the delegate that formats it as SQL. Adding the same key
		/// twice throws ArgumentException.
		/// </summary>
		private void InitializeOperationFormats()
		{
			OperationFormats = new Dictionary<string, OperationFormat>();
			Dictionary<string, OperationFormat> operationFormats = OperationFormats;
			operationFormats.Add("addition", GetAddFormat);
			operationFormats.Add("subtraction", GetSubtractFormat);
			operationFormats.Add("division", GetDivideFormat);
			operationFormats.Add("multiplication", GetMultiplyFormat);
			operationFormats.Add("equal", GetNullSafeEqualFormat);
			operationFormats.Add("notEqual", GetNullSafeNotEqualFormat);
			operationFormats.Add("lessThan", GetLessThanFormat);
			operationFormats.Add("greaterThan", GetGreaterThanFormat);
			operationFormats.Add("lessThanEqual", GetLessThanOrEqualFormat);
			operationFormats.Add("greaterThanEqual", GetGreaterThanOrEqualFormat);
			operationFormats.Add("isNull", GetIsNullFormat);
			operationFormats.Add("notNull", GetIsNotNullFormat);
			operationFormats.Add("and", GetAndFormat);
			operationFormats.Add("or", GetOrFormat);
			operationFormats.Add("not", GetNotFormat);
			operationFormats.Add("contains", GetContainsFormat);
			operationFormats.Add("startsWith", GetStartsWithFormat);
			operationFormats.Add("endsWith", FormatEndsWith);
			operationFormats.Add("sameYear", FormatSameYear);
			operationFormats.Add("sameMonth", FormatSameMonth);
			operationFormats.Add("sameWeek", FormatSameWeek);
			operationFormats.Add("sameDay", FormatSameDay);
			operationFormats.Add("sameDayAndDayBefore", FormatWithinOneDay);
			operationFormats.Add("sameHour", FormatSameHour);
			operationFormats.Add("sameQuarter", FormatSameQuarter);
			operationFormats.Add("within1Minute", FormatWithinOneMinute);
			operationFormats.Add("within5Minutes", FormatWithinFiveMinutes);
			operationFormats.Add("within10Minutes", FormatWithinTenMinutes);
			operationFormats.Add("within15Minutes", FormatWithinFifteenMinutes);
			operationFormats.Add("within30Minutes", FormatWithinThirtyMinutes);
			operationFormats.Add("within1Hour", FormatWithinOneHour);
			operationFormats.Add("within12Hours", FormatWithinTwelveHours);
			operationFormats.Add("dayOfWeek", FormatWeekday);
			operationFormats.Add("dayOfMonth", FormatDayOfMonth);
			operationFormats.Add("monthOfYear", FormatMonthPart);
			operationFormats.Add("yearOfDate", FormatYearPart);
			operationFormats.Add("weekOfMonth", FormatWeekOfMonth);
			operationFormats.Add("ticks", FormatDateAsFloat);
			operationFormats.Add("timeOfDate", FormatTimePart);
			operationFormats.Add("dateOfDateTime", FormatDatePart);
			operationFormats.Add("condition", FormatCaseWhen);
			operationFormats.Add("floor", FormatFloor);
			operationFormats.Add("round", FormatRound);
			operationFormats.Add("ceiling", FormatCeiling);
		}
		
		/// <summary>
		/// Operations that are not string comparisons get an empty clause. Both collations are
		/// accent-sensitive and differ only in case handling.
		/// </summary>
		private string GetCollationClause(OperationBase operation)
		{
			Expressions.StringComparison comparison = operation as Expressions.StringComparison;
			if (comparison == null)
				return string.Empty;
			if (comparison.IgnoreCase)
				return "COLLATE SQL_Latin1_General_CP1_CI_AS";
			return "COLLATE SQL_Latin1_General_CP1_CS_AS";
		}
	
		/// <summary>
		/// Returns true when every field in fields1 occurs in fields2. A null fields2 counts as
		/// containing everything, and an empty fields1 also gives true. Contains uses Equals and a
		/// linear scan.
		/// </summary>
		private static bool ContainsAllFields(IEnumerable<DataField> fields1, IEnumerable<DataField> fields2)
		{
			if (fields2 == null)
				return true;
			
			List<DataField> queryFields = new List<DataField>(fields2);
			foreach (DataField value in fields1)
				if (!queryFields.Contains(value))
					return false;
			return true;
		}
		
		/// <summary>
		/// The fields are copied into a List so that IsOperandSupported receives a list.
		/// </summary>
		private bool EvaluateCondition(IOperand operand, SysaVo.WinForms.Internal.IIndexableEnumerable<DataField> fields)
		{
			List<DataField> fieldList = new List<DataField>(fields);
			return IsOperandSupported(operand, fieldList);
		}
	}
}
