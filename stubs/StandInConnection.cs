// Stand-in for a SQL Server connection, which can't be had here. It hands every command on to an
// in-memory SQLite database, with the SQL Server collations and functions that the library's SQL
// provider names registered as SQLite collations and functions.
using System;
using System.Data;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	public sealed class StandInConnection : IDbConnection
	{
		private static int s_count;
		private readonly SqliteConnection m_keeper;
		private readonly SqliteConnection m_connection;

		/// <summary>A new, empty in-memory database that lives as long as this connection.</summary>
		public StandInConnection()
		{
			string source = "Data Source=standin" + System.Threading.Interlocked.Increment(ref s_count) + ";Mode=Memory;Cache=Shared";
			// The keeper holds the shared in-memory database open while the connection is closed.
			m_keeper = new SqliteConnection(source);
			m_keeper.Open();
			m_connection = new SqliteConnection(source);
			Register(m_connection);
		}

		internal SqliteConnection Inner => m_connection;

		/// <summary>
		/// Setting the connection string throws in this stub, unlike SqlConnection, which takes a
		/// new one while the connection is closed.
		/// </summary>
		public string ConnectionString { get => m_connection.ConnectionString; set => throw new NotSupportedException(); }
		public int ConnectionTimeout => m_connection.ConnectionTimeout;
		public string Database => m_connection.Database;
		public ConnectionState State => m_connection.State;

		public IDbTransaction BeginTransaction() => m_connection.BeginTransaction();
		// SQLite has no repeatable read; it is serializable, which is stricter.
		public IDbTransaction BeginTransaction(IsolationLevel il) => m_connection.BeginTransaction(il == IsolationLevel.RepeatableRead ? IsolationLevel.Serializable : il);
		public void ChangeDatabase(string databaseName) => m_connection.ChangeDatabase(databaseName);
		public void Close() => m_connection.Close();
		public void Open() => m_connection.Open();
		public IDbCommand CreateCommand() => new StandInCommand { Connection = this };
		public StandInCommand CreateCommand(string text) => new StandInCommand { Connection = this, CommandText = text };

		public void Dispose()
		{
			m_connection.Dispose();
			m_keeper.Dispose();
		}

		/// <summary>The declared type of a column of that name in any table, or null.</summary>
		internal string DeclaredType(string column)
		{
			using (var command = m_keeper.CreateCommand())
			{
				command.CommandText = "select t.type from sqlite_master m, pragma_table_info(m.name) t where m.type = 'table' and t.name = @column collate nocase";
				command.Parameters.AddWithValue("@column", column);
				return command.ExecuteScalar() as string;
			}
		}

		private static void Register(SqliteConnection c)
		{
			c.CreateCollation("SQL_Latin1_General_CP1_CI_AS", (a, b) => string.Compare(a, b, StringComparison.OrdinalIgnoreCase));
			c.CreateCollation("SQL_Latin1_General_CP1_CS_AS", (a, b) => string.CompareOrdinal(a, b));
			c.CreateFunction<string, object, object, long?>("DateDiff", (unit, a, b) => a == null || b == null ? (long?)null : DateDiff(unit, Date(a), Date(b)), true);
			c.CreateFunction<string, object, long?>("datepart", (unit, a) => a == null ? (long?)null : DatePart(unit, Date(a)), true);
			c.CreateFunction<object, long?>("day", a => a == null ? (long?)null : Date(a).Day, true);
			c.CreateFunction<string, long, object, string>("dateadd", (unit, n, a) => a == null ? null : Text(DateAdd(unit, n, Date(a))), true);
			c.CreateFunction<string, object, object>("convert", Convert, true);
			// Floor and ceiling return a double here even for an integer or decimal argument,
			// unlike SQL Server, which returns the argument's own type.
			c.CreateFunction<double?, double?>("Floor", x => x == null ? (double?)null : Math.Floor(x.Value), true);
			c.CreateFunction<double?, double?>("ceiling", x => x == null ? (double?)null : Math.Ceiling(x.Value), true);
		}

		private static readonly DateTime s_sqlEpoch = new DateTime(1900, 1, 1);

		internal static DateTime Date(object value)
		{
			if (value is DateTime d)
				return d;
			if (value is double days)
				return s_sqlEpoch.AddDays(days);
			return DateTime.Parse(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
		}

		internal static string Text(DateTime value) => value.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture).TrimEnd('.');

		private static string Unit(string unit)
		{
			switch (unit.ToLowerInvariant())
			{
				case "yy": case "yyyy": return "year";
				case "qq": case "q": return "quarter";
				case "mm": case "m": return "month";
				case "dy": case "y": return "dayofyear";
				case "dd": case "d": return "day";
				case "wk": case "ww": return "week";
				case "dw": case "w": return "weekday";
				case "hh": return "hour";
				case "mi": case "n": return "minute";
				case "ss": case "s": return "second";
				default: return unit.ToLowerInvariant();
			}
		}

		// SQL Server counts the unit boundaries crossed between the two dates; weeks start on Sunday.
		private static long DateDiff(string unit, DateTime a, DateTime b)
		{
			// A unit finer than a second, such as millisecond, reaches the default and throws
			// here, as it does in DatePart and DateAdd, unlike SQL Server, which accepts it.
			switch (Unit(unit))
			{
				case "year": return b.Year - a.Year;
				case "quarter": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
				case "month": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
				case "dayofyear":
				case "day": return (long)(b.Date - a.Date).TotalDays;
				case "week": return (long)(b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).TotalDays / 7;
				case "hour": return (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
				case "minute": return (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
				case "second": return (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
				default: throw new SqliteException("Invalid datediff unit " + unit, 1);
			}
		}

		private static long Trunc(DateTime d, long unitTicks) => d.Ticks - d.Ticks % unitTicks;

		// DATEFIRST is 7 (US English): Sunday is weekday 1 and week 1 is the week holding 1 January.
		private static long DatePart(string unit, DateTime d)
		{
			switch (Unit(unit))
			{
				case "year": return d.Year;
				case "quarter": return (d.Month - 1) / 3 + 1;
				case "month": return d.Month;
				case "dayofyear": return d.DayOfYear;
				case "day": return d.Day;
				case "weekday": return (int)d.DayOfWeek + 1;
				case "week": return (d.DayOfYear - 1 + (int)new DateTime(d.Year, 1, 1).DayOfWeek) / 7 + 1;
				case "hour": return d.Hour;
				case "minute": return d.Minute;
				case "second": return d.Second;
				default: throw new SqliteException("Invalid datepart unit " + unit, 1);
			}
		}

		private static DateTime DateAdd(string unit, long n, DateTime d)
		{
			switch (Unit(unit))
			{
				case "year": return d.AddYears((int)n);
				case "quarter": return d.AddMonths((int)n * 3);
				case "month": return d.AddMonths((int)n);
				case "dayofyear":
				case "day":
				case "weekday": return d.AddDays(n);
				case "week": return d.AddDays(n * 7);
				case "hour": return d.AddHours(n);
				case "minute": return d.AddMinutes(n);
				case "second": return d.AddSeconds(n);
				default: throw new SqliteException("Invalid dateadd unit " + unit, 1);
			}
		}

		private static object Convert(string type, object value)
		{
			if (value == null)
				return null;
			switch (type.ToLowerInvariant())
			{
				case "datetime": return Text(Date(value));
				case "date": return Date(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				// A time converted back to datetime lands on 1900-01-01, as in SQL Server.
				case "time": return Text(s_sqlEpoch + Date(value).TimeOfDay);
				// A datetime as float is the days since 1900-01-01, the time as a fraction.
				case "float": return value is string ? (Date(value) - s_sqlEpoch).TotalDays : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
				// A double is rounded to the nearest integer with halves to even, so 3.7 gives 4,
				// unlike SQL Server's conversion to int, which truncates 3.7 to 3.
				case "int": return System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
				default: return System.Convert.ToString(value, CultureInfo.InvariantCulture);
			}
		}
	}
}
