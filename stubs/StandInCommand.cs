// Stand-in for a SQL Server command, data adapter and data reader, which can't be had here. A command
// is handed on to SQLite; before it runs, only what SQLite's grammar can't take is rewritten (top (n),
// a unit keyword as a function's first argument, + between strings). The reader gives values in the
// types SQL Server gives for the columns' declared types, count(*) as int, and min, max, sum and avg
// of a column in that column's type.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	/// <summary>
	/// StandInCommand needs no comment beyond the few below; they mark where it does less or other
	/// than the SQL Server command, adapter and reader it stands in for.
	/// </summary>
	public sealed class StandInCommand : IDbCommand
	{
		private readonly SqliteCommand m_command = new SqliteCommand();
		private StandInConnection m_connection;

		/// <summary>Each command text as this stand-in received it, before any rewriting.</summary>
		public static readonly List<string> Received = new List<string>();

		public string CommandText { get; set; }
		public int CommandTimeout { get => m_command.CommandTimeout; set => m_command.CommandTimeout = value; }
		public CommandType CommandType { get => m_command.CommandType; set => m_command.CommandType = value; }
		public IDbConnection Connection
		{
			get => m_connection;
			set { m_connection = (StandInConnection)value; m_command.Connection = m_connection?.Inner; }
		}
		public IDataParameterCollection Parameters => m_command.Parameters;
		public IDbTransaction Transaction { get => m_command.Transaction; set => m_command.Transaction = (SqliteTransaction)value; }
		public UpdateRowSource UpdatedRowSource { get => m_command.UpdatedRowSource; set => m_command.UpdatedRowSource = value; }

		public void Cancel() => m_command.Cancel();
		public IDbDataParameter CreateParameter() => m_command.CreateParameter();
		/// <summary>
		/// Prepare does nothing in this stub, unlike SqlCommand, which prepares the command on the
		/// server.
		/// </summary>
		public void Prepare() { }
		public void Dispose() => m_command.Dispose();

		/// <summary>Adds a parameter with its value, as a caller fills the adapter's commands.</summary>
		public StandInCommand AddParameter(string name, object value, string sourceColumn = null)
		{
			var parameter = m_command.CreateParameter();
			parameter.ParameterName = name;
			parameter.Value = value ?? DBNull.Value;
			parameter.SourceColumn = sourceColumn;
			m_command.Parameters.Add(parameter);
			return this;
		}

		private void Prepare(out Dictionary<string, string> resultTypes)
		{
			lock (Received)
				Received.Add(CommandText);
			m_command.CommandText = Rewrite(CommandText, out resultTypes);
			// SQLite gives an aggregate no declared type; SQL Server gives it the column's.
			foreach (Match m in s_aggregate.Matches(CommandText))
			{
				string declared = m_connection.DeclaredType(m.Groups[1].Value);
				if (declared != null && !resultTypes.ContainsKey(m.Groups[2].Value))
					resultTypes.Add(m.Groups[2].Value, declared);
			}
		}

		public int ExecuteNonQuery()
		{
			Prepare(out _);
			return m_command.ExecuteNonQuery();
		}

		public object ExecuteScalar()
		{
			using (var reader = ExecuteReader())
				return reader.Read() ? reader.GetValue(0) : null;
		}

		public IDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			Prepare(out var resultTypes);
			// SQLite reads the schema of a statement without running it to the end; the flags that
			// SQL Server needs for that are not needed here.
			return new StandInDataReader(m_command.ExecuteReader(behavior & ~(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo)), resultTypes);
		}

		private static readonly Regex s_unitArgument = new Regex(@"\b(datediff|datepart|dateadd|convert)\s*\(\s*([A-Za-z_]+)\s*,", RegexOptions.IgnoreCase);
		private static readonly Regex s_stringPlus = new Regex(@"('(?:[^']|'')*')\s*\+|\+\s*('(?:[^']|'')*')");
		private static readonly Regex s_top = new Regex(@"\bselect\s+top\s*\(?\s*(\d+|@\w+)\s*\)?", RegexOptions.IgnoreCase);
		private static readonly Regex s_count = new Regex(@"\bcount\s*\(\s*\*\s*\)\s+as\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);
		private static readonly Regex s_aggregate = new Regex(@"\b(?:min|max|sum|avg)\s*\(\s*\[?(\w+)\]?\s*\)\s+as\s+\[?(\w+)\]?", RegexOptions.IgnoreCase);

		internal static string Rewrite(string text, out Dictionary<string, string> resultTypes)
		{
			resultTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match m in s_count.Matches(text))
				resultTypes[m.Groups[1].Value] = "int";
			text = s_unitArgument.Replace(text, m => m.Groups[1].Value + "('" + m.Groups[2].Value + "',");
			text = s_stringPlus.Replace(text, m => m.Groups[1].Success ? m.Groups[1].Value + " ||" : "|| " + m.Groups[2].Value);
			// select top (n) ... becomes select ... limit n, the limit closing that select where its
			// parenthesis closes or the text ends.
			Match top;
			while ((top = s_top.Match(text)).Success)
			{
				int depth = 0, end = top.Index + top.Length;
				for (; end < text.Length; end++)
				{
					if (text[end] == '(')
						depth++;
					else if (text[end] == ')' && depth-- == 0)
						break;
				}
				var sb = new StringBuilder(text);
				sb.Insert(end, " limit " + top.Groups[1].Value + " ");
				sb.Remove(top.Index, top.Length).Insert(top.Index, "select ");
				text = sb.ToString();
			}
			return text;
		}
	}

	public sealed class StandInDataAdapter : IDbDataAdapter
	{
		public IDbCommand SelectCommand { get; set; }
		public IDbCommand InsertCommand { get; set; }
		public IDbCommand UpdateCommand { get; set; }
		public IDbCommand DeleteCommand { get; set; }

		public MissingMappingAction MissingMappingAction { get; set; } = MissingMappingAction.Passthrough;
		public MissingSchemaAction MissingSchemaAction { get; set; } = MissingSchemaAction.Add;
		public ITableMappingCollection TableMappings { get; } = new System.Data.Common.DataTableMappingCollection();

		/// <summary>
		/// Fill loads only the first result set, into the data set's first table whatever its name
		/// or else into a new table named Table, and ignores TableMappings and MissingSchemaAction,
		/// unlike DbDataAdapter, which fills a table for each result set and chooses and shapes the
		/// tables through those settings.
		/// </summary>
		public int Fill(DataSet dataSet)
		{
			bool open = SelectCommand.Connection.State == ConnectionState.Open;
			if (!open)
				SelectCommand.Connection.Open();
			try
			{
				var table = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : dataSet.Tables.Add("Table");
				using (var reader = SelectCommand.ExecuteReader())
					table.Load(reader);
				return table.Rows.Count;
			}
			finally
			{
				if (!open)
					SelectCommand.Connection.Close();
			}
		}

		/// <summary>
		/// FillSchema throws in this stub, unlike SqlDataAdapter, which adds tables shaped by the
		/// select's schema to the data set.
		/// </summary>
		public DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType) => throw new NotSupportedException();
		/// <summary>
		/// This gives no parameters even when the select command has some, unlike DbDataAdapter,
		/// which gives the select command's parameters.
		/// </summary>
		public IDataParameter[] GetFillParameters() => new IDataParameter[0];
		/// <summary>
		/// Update throws in this stub, unlike SqlDataAdapter, which runs the insert, update and
		/// delete commands for the rows that changed.
		/// </summary>
		public int Update(DataSet dataSet) => throw new NotSupportedException();
	}

	public sealed class StandInDataReader : IDataReader
	{
		private readonly SqliteDataReader m_reader;
		private readonly Type[] m_types;

		internal StandInDataReader(SqliteDataReader reader, Dictionary<string, string> resultTypes)
		{
			m_reader = reader;
			m_types = new Type[reader.FieldCount];
			for (int i = 0; i < m_types.Length; i++)
				m_types[i] = TypeOf(resultTypes.TryGetValue(reader.GetName(i), out string declared) ? declared : reader.GetDataTypeName(i));
		}

		// The .NET type SQL Server gives for a column's declared type; null where SQLite's own type stands.
		private static Type TypeOf(string declared)
		{
			switch (Regex.Replace(declared ?? "", @"\(.*$", "").Trim().ToLowerInvariant())
			{
				case "datetime": case "datetime2": case "date": case "smalldatetime": return typeof(DateTime);
				case "time": return typeof(TimeSpan);
				case "bit": return typeof(bool);
				case "int": case "smallint": case "tinyint": return typeof(int);
				case "bigint": return typeof(long);
				case "float": case "real": return typeof(double);
				case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
				case "char": case "nchar": case "varchar": case "nvarchar": case "text": case "ntext": return typeof(string);
				case "uniqueidentifier": return typeof(Guid);
				case "varbinary": case "binary": case "image": return typeof(byte[]);
				default: return null;
			}
		}

		public object GetValue(int i)
		{
			object value = m_reader.GetValue(i);
			Type type = m_types[i];
			if (value is DBNull || type == null || type.IsInstanceOfType(value))
				return value;
			if (type == typeof(DateTime))
				return StandInConnection.Date(value);
			if (type == typeof(TimeSpan))
				return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
			if (type == typeof(Guid))
				return m_reader.GetGuid(i);
			return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public Type GetFieldType(int i) => m_types[i] ?? m_reader.GetFieldType(i);

		public DataTable GetSchemaTable()
		{
			DataTable schema = m_reader.GetSchemaTable();
			// SQL Server tells whether a column can be written; here an expression can't.
			if (!schema.Columns.Contains("IsReadOnly"))
				schema.Columns.Add("IsReadOnly", typeof(bool));
			for (int i = 0; i < schema.Rows.Count; i++)
			{
				schema.Rows[i]["DataType"] = GetFieldType(i);
				schema.Rows[i]["IsReadOnly"] = Equals(schema.Rows[i]["IsExpression"], true);
				// SQL Server always tells both; a computed column is no key and may be null.
				if (schema.Rows[i]["IsKey"] is DBNull)
					schema.Rows[i]["IsKey"] = false;
				if (schema.Rows[i]["AllowDBNull"] is DBNull)
					schema.Rows[i]["AllowDBNull"] = true;
			}
			return schema;
		}

		public int GetValues(object[] values)
		{
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++)
				values[i] = GetValue(i);
			return n;
		}

		public object this[int i] => GetValue(i);
		public object this[string name] => GetValue(GetOrdinal(name));
		public int Depth => m_reader.Depth;
		public bool IsClosed => m_reader.IsClosed;
		public int RecordsAffected => m_reader.RecordsAffected;
		public int FieldCount => m_reader.FieldCount;
		public void Close() => m_reader.Close();
		public void Dispose() => m_reader.Dispose();
		public bool NextResult() => m_reader.NextResult();
		public bool Read() => m_reader.Read();
		public string GetName(int i) => m_reader.GetName(i);
		public int GetOrdinal(string name) => m_reader.GetOrdinal(name);
		public string GetDataTypeName(int i) => m_reader.GetDataTypeName(i);
		public bool IsDBNull(int i) => m_reader.IsDBNull(i);
		/// <summary>
		/// GetBoolean and the numeric and string getters below convert the value with Convert, so
		/// GetInt32 on a double column or GetString on a number gives a result, unlike
		/// SqlDataReader, whose typed getters do no conversion and throw InvalidCastException.
		/// </summary>
		public bool GetBoolean(int i) => (bool)System.Convert.ChangeType(GetValue(i), typeof(bool));
		public byte GetByte(int i) => System.Convert.ToByte(GetValue(i));
		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => m_reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
		public char GetChar(int i) => m_reader.GetChar(i);
		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => m_reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
		public IDataReader GetData(int i) => throw new NotSupportedException();
		public DateTime GetDateTime(int i) => (DateTime)GetValue(i);
		public decimal GetDecimal(int i) => System.Convert.ToDecimal(GetValue(i));
		public double GetDouble(int i) => System.Convert.ToDouble(GetValue(i));
		public float GetFloat(int i) => System.Convert.ToSingle(GetValue(i));
		public Guid GetGuid(int i) => m_reader.GetGuid(i);
		public short GetInt16(int i) => System.Convert.ToInt16(GetValue(i));
		public int GetInt32(int i) => System.Convert.ToInt32(GetValue(i));
		public long GetInt64(int i) => System.Convert.ToInt64(GetValue(i));
		public string GetString(int i) => System.Convert.ToString(GetValue(i), CultureInfo.InvariantCulture);
	}
}
