using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SqlServerStandIn;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	/// <summary>
	/// SqlServerDataProvider over the SQL Server stand-in: the transformer's work pushed into one
	/// statement, and editing through the consumer.
	/// </summary>
	public class SqlServerProviderTests : IDisposable
	{
		class Consumer : DataConsumer
		{
			protected override void OnReadData() { }
			protected override Control BindingControl { get { return null; } }
			protected override string DataMember { get { return null; } }
			protected override void OnDataChanged(object sender, ListChangedEventArgs e) { }
		}

		static readonly object[][] Rows =
		{
			new object[] { 1, "North", 10.0 }, new object[] { 2, "South", 5.0 }, new object[] { 3, "North", 7.0 },
			new object[] { 4, "East", 1.0 }, new object[] { 5, "South", 3.0 }, new object[] { 6, "West", 20.0 },
			new object[] { 7, "East", 4.0 }, new object[] { 8, "West", 2.0 },
		};

		readonly StandInConnection connection = new StandInConnection();
		readonly StandInDataAdapter adapter = new StandInDataAdapter();

		public SqlServerProviderTests()
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			connection.Open();
			connection.CreateCommand("create table Sales (Id int primary key, Region nvarchar(20), Amount float)").ExecuteNonQuery();
			foreach (object[] row in Rows)
				connection.CreateCommand("insert into Sales values (@id, @region, @amount)")
					.AddParameter("@id", row[0]).AddParameter("@region", row[1]).AddParameter("@amount", row[2]).ExecuteNonQuery();
			adapter.SelectCommand = connection.CreateCommand("select Id, Region, Amount from Sales");
		}

		public void Dispose()
		{
			connection.Dispose();
		}

		static DataTable Table()
		{
			var t = new DataTable("Sales");
			t.Columns.Add("Id", typeof(int));
			t.Columns.Add("Region", typeof(string));
			t.Columns.Add("Amount", typeof(double));
			foreach (object[] row in Rows)
				t.Rows.Add(row);
			return t;
		}

		static Consumer NewConsumer(object source, out AnalysisDataTransformer transformer)
		{
			var consumer = new Consumer();
			consumer.DataSource = source;
			consumer.FillFromSchema();
			transformer = new AnalysisDataTransformer();
			consumer.Transformers.Add(transformer);
			return consumer;
		}

		// Region and summed amount of each group, and the ids of its rows: amounts above 2.5, the
		// two largest sums.
		static List<string> TopRegions(object source)
		{
			AnalysisDataTransformer transformer;
			Consumer consumer = NewConsumer(source, out transformer);
			var region = (StringDataField)consumer.DataFields["Region"];
			var amount = (NumericDataField)consumer.DataFields["Amount"];
			amount.AggregationMethod = NumericDataField.AggregationMethods.Sum;
			amount.SortDirection = SortDirection.Descending;
			transformer.ItemsFilter = new TreeFilteringCondition { Tree = new NumericGreaterThan((NumericLeaf)amount, (NumericLeaf)2.5) };
			transformer.Grouping.Add(region);
			transformer.Sorting.Add(amount);
			transformer.Top = 2;
			consumer.ReadData();
			DataField id = consumer.DataFields["Id"];
			return consumer.GetDataItems().Cast<IDataGroup>()
				.Select(g => region.GetValue(g) + "=" + Convert.ToDouble(amount.GetValue(g), CultureInfo.InvariantCulture)
					+ " (" + string.Join(",", g.Cast<object>().Select(r => id.GetValue(r))) + ")")
				.ToList();
		}

		// The ids of the rows the consumer reads, in order.
		static int[] Ids(DataConsumer consumer)
		{
			DataField id = consumer.DataFields["Id"];
			return consumer.GetDataItems().Cast<object>().Select(r => Convert.ToInt32(id.GetValue(r))).OrderBy(i => i).ToArray();
		}

		[Fact]
		public void TransformationsArePushedIntoOneStatement()
		{
			StandInCommand.Received.Clear();
			List<string> pushed = TopRegions(SqlServerDataProvider.CreateFromDataSource(adapter));
			Assert.Equal(new[] { "West=20 (6)", "North=17 (1,3)" }, pushed);
			Assert.Equal(TopRegions(Table()), pushed);
			// The rows came from one statement holding the filter, the grouping with its sum, the
			// order and the page, with the values as parameters.
			string sql = StandInCommand.Received.Last(t => t.Contains("Group by"));
			foreach (string part in new[] { "where ([Amount] > @p0", "sum([Amount]) as [Amount]", "ORDER BY sum([Amount]) DESC", "[ROW_NUMBER] between @p1 and @p2" })
				Assert.Contains(part, sql);
			Assert.DoesNotContain("2.5", sql);

			// A string filter compares under the collation its IgnoreCase asks for.
			AnalysisDataTransformer transformer;
			Consumer consumer = NewConsumer(SqlServerDataProvider.CreateFromDataSource(adapter), out transformer);
			var equal = new StringEqual((StringDataField)consumer.DataFields["Region"], "north");
			transformer.ItemsFilter = new TreeFilteringCondition { Tree = equal };
			equal.IgnoreCase = true;
			Assert.Equal(new[] { 1, 3 }, Ids(consumer));
			Assert.Contains("COLLATE SQL_Latin1_General_CP1_CI_AS", StandInCommand.Received.Last());
			equal.IgnoreCase = false;
			Assert.Empty(Ids(consumer));

			// Any other adapter is read as it is.
			consumer = NewConsumer(adapter, out transformer);
			Assert.Equal(Rows.Select(r => (int)r[0]), Ids(consumer));
			Assert.Equal("select Id, Region, Amount from Sales", StandInCommand.Received.Last());
			// A row that can't be read fails each read until it is put right, and no read gives
			// the rows before it alone.
			connection.CreateCommand("insert into Sales values (9, 'East', 'n/a')").ExecuteNonQuery();
			consumer = NewConsumer(adapter, out transformer);
			Assert.ThrowsAny<Exception>(() => Ids(consumer));
			Assert.ThrowsAny<Exception>(() => Ids(consumer));
			connection.CreateCommand("update Sales set Amount = 9 where Id = 9").ExecuteNonQuery();
			Assert.Equal(9, Ids(consumer).Length);
		}

		static EditingDetailsCollection Details(params object[] columnsAndValues)
		{
			var details = new EditingDetailsCollection();
			for (int i = 0; i < columnsAndValues.Length; i += 2)
				details.Add(new EditingDetail((string)columnsAndValues[i], columnsAndValues[i + 1]));
			return details;
		}

		// Region and amount of the row in the table, or null.
		string Table(int id)
		{
			object value = connection.CreateCommand("select Region || '=' || Amount from Sales where Id = @id").AddParameter("@id", id).ExecuteScalar();
			return value as string;
		}

		[Fact]
		public void RowsAreEditedThroughTheConsumer()
		{
			adapter.InsertCommand = connection.CreateCommand("insert into Sales (Id, Region, Amount) values (@id, @region, @amount)")
				.AddParameter("@id", null, "Id").AddParameter("@region", null, "Region").AddParameter("@amount", null, "Amount");
			adapter.UpdateCommand = connection.CreateCommand("update Sales set Region = @region, Amount = @amount where Id = @id")
				.AddParameter("@id", null, "Id").AddParameter("@region", null, "Region").AddParameter("@amount", null, "Amount");
			adapter.DeleteCommand = connection.CreateCommand("delete from Sales where Id = @id").AddParameter("@id", null, "Id");
			// A consumer with no transformer reads the select's rows as they are.
			var consumer = new Consumer { DataSource = SqlServerDataProvider.CreateFromDataSource(adapter) };
			consumer.FillFromSchema();
			var editing = (IUpdateableConsumer)consumer;
			Assert.Equal(DataEditingCapability.MultiRow, editing.InsertSupport);
			Assert.Equal(DataEditingCapability.SingleRow, editing.UpdateSupport);
			Assert.Equal(Rows.Select(r => string.Join(" ", r)), Read(consumer));

			Assert.Equal(2, editing.Insert(new[] { Details("Id", 9, "Region", "North", "Amount", 8.0), Details("Id", 10, "Region", null, "Amount", 1.0) }));
			Assert.Equal("North=8.0", Table(9));
			// A null value is stored as NULL.
			Assert.Null(Table(10));
			// Update opens the connection it needs.
			connection.Close();
			Assert.True(editing.Update(Details("Id", 2, "Region", "South", "Amount", 5.0), Details("Amount", 50.0)));
			Assert.Equal("South=50.0", Table(2));
			Assert.True(editing.Delete(Details("Id", 3)));
			Assert.False(editing.Delete(Details("Id", 3)));
			// A key already taken inserts nothing, and leaves the provider usable.
			Assert.Equal(0, editing.Insert(new[] { Details("Id", 1, "Region", "East", "Amount", 1.0) }));
			// The next read shows the changes.
			Assert.Equal(new[] { 1, 2, 4, 5, 6, 7, 8, 9, 10 }, Ids(consumer));
			Assert.Equal(new[] { "2 South 50", "9 North 8", "10  1" }, Read(consumer).Where(r => r.StartsWith("2 ") || r.StartsWith("9 ") || r.StartsWith("10 ")));
		}

		// Each row the consumer reads, its values joined by blanks.
		static IEnumerable<string> Read(DataConsumer consumer)
		{
			consumer.ReadData();
			return consumer.GetDataItems().Cast<object>().Select(r => string.Join(" ", consumer.DataFields.Cast<DataField>().Select(f => f.GetValue(r)))).ToList();
		}

		// Deals put in memory (a DataTable) or into the stand-in's database; a column name holds a space.
		object Deals(bool sql)
		{
			object[][] rows =
			{
				new object[] { 1, "North", 12.0, new DateTime(2024, 1, 5) }, new object[] { 2, "South", 5.0, new DateTime(2024, 2, 9) },
				new object[] { 3, "North", 7.0, new DateTime(2024, 1, 20) }, new object[] { 4, "East", 4.0, new DateTime(2024, 3, 1) },
				new object[] { 5, "South", 3.0, new DateTime(2024, 2, 1) }, new object[] { 6, "West", 20.0, new DateTime(2024, 1, 31) },
				new object[] { 7, "East", 1.0, new DateTime(2024, 3, 15) }, new object[] { 8, "West", 10.0, new DateTime(2024, 2, 28) },
			};
			if (!sql)
			{
				var t = new DataTable("Deals");
				t.Columns.Add("Id", typeof(int));
				t.Columns.Add("Region", typeof(string));
				t.Columns.Add("Amount", typeof(double));
				t.Columns.Add("Sold On", typeof(DateTime));
				foreach (object[] row in rows)
					t.Rows.Add(row);
				return t;
			}
			connection.CreateCommand("create table if not exists Deals (Id int primary key, Region nvarchar(20), Amount float, [Sold On] datetime)").ExecuteNonQuery();
			connection.CreateCommand("delete from Deals").ExecuteNonQuery();
			foreach (object[] row in rows)
				connection.CreateCommand("insert into Deals values (@id, @region, @amount, @sold)")
					.AddParameter("@id", row[0]).AddParameter("@region", row[1]).AddParameter("@amount", row[2]).AddParameter("@sold", row[3]).ExecuteNonQuery();
			var deals = new StandInDataAdapter();
			deals.SelectCommand = connection.CreateCommand("select Id, Region, Amount, [Sold On] from Deals");
			return SqlServerDataProvider.CreateFromDataSource(deals);
		}

		class Median : DataField.IAggregationMethod<double?>
		{
			public double? Aggregate(double? current, double? lastResult, int index, bool last) { return current; }
			public string DisplayName { get { return Key; } }
			public string Key { get { return "Median"; } }
		}

		// Title, region and amount of each group, and the ids of its rows.
		static List<string> Groups(object source, Action<DataFieldCollection, AnalysisDataTransformer> setup)
		{
			AnalysisDataTransformer transformer;
			Consumer consumer = NewConsumer(source, out transformer);
			setup(consumer.DataFields, transformer);
			consumer.ReadData();
			DataField id = consumer.DataFields["Id"], region = consumer.DataFields["Region"], amount = consumer.DataFields["Amount"];
			return consumer.GetDataItems().Cast<IDataGroup>()
				.Select(g => g.Title + ": " + region.GetValue(g) + "=" + amount.GetValue(g) + " (" + string.Join(",", g.Cast<object>().Select(r => id.GetValue(r))) + ")")
				.ToList();
		}

		static void ByFive(DataFieldCollection fields, IntervalOriginMode origin)
		{
			var byFive = NumericDataField.GroupMemberships.FixedSizeInterval;
			byFive.Size = 5;
			byFive.OriginMode = origin;
			fields["Amount"].GroupMembership = byFive;
		}

		[Fact]
		public void GroupingsByExpressionGiveTheInMemoryGroupsAndAggregates()
		{
			var cases = new Action<DataFieldCollection, AnalysisDataTransformer>[]
			{
				// Sum of the grouped field itself; First follows the rows' order within an interval.
				(fields, t) => { ByFive(fields, IntervalOriginMode.Fixed); fields["Amount"].AggregationMethod = NumericDataField.AggregationMethods.Sum;
					fields["Region"].AggregationMethod = StringDataField.AggregationMethods.First; t.Grouping.Add(fields["Amount"]); },
				(fields, t) => { ByFive(fields, IntervalOriginMode.Fixed); fields["Amount"].AggregationMethod = NumericDataField.AggregationMethods.Last; t.Grouping.Add(fields["Amount"]); },
				// The origin taken from the first record in descending order.
				(fields, t) => { ByFive(fields, IntervalOriginMode.FirstRecord); fields["Amount"].SortDirection = SortDirection.Descending; t.Grouping.Add(fields["Amount"]); },
				// Months of a column whose name holds a space, titled as in memory.
				(fields, t) => { fields["Sold On"].GroupMembership = DateTimeDataField.GroupMemberships.Month; fields["Amount"].AggregationMethod = NumericDataField.AggregationMethods.First;
					t.Grouping.Add(fields["Sold On"]); },
				// An aggregation SQL can't write is left to the transformer.
				(fields, t) => { fields["Amount"].AggregationMethod = new Median(); t.Grouping.Add(fields["Region"]); },
			};
			foreach (var setup in cases)
				Assert.Equal(Groups(Deals(false), setup), Groups(Deals(true), setup));
			Assert.EndsWith(": East=8 (4,5,7)", Groups(Deals(true), cases[0])[0]);
			Assert.Equal("2024 March: East=4 (4,7)", Groups(Deals(true), cases[3])[2]);
		}
	}
}
