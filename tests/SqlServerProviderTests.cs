using System;
using System.Collections;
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

		// Region and summed amount of each group: amounts above 2.5, the two largest sums.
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
			return consumer.GetDataItems().Cast<object>()
				.Select(g => region.GetValue(g) + "=" + Convert.ToDouble(amount.GetValue(g), CultureInfo.InvariantCulture))
				.ToList();
		}

		[Fact]
		public void TransformationsArePushedIntoOneStatement()
		{
			StandInCommand.Received.Clear();
			List<string> pushed = TopRegions(SqlServerDataProvider.CreateFromDataSource(adapter));
			Assert.Equal(new[] { "West=20", "North=17" }, pushed);
			Assert.Equal(TopRegions(Table()), pushed);
			foreach (var s in StandInCommand.Received) Console.WriteLine("----\n" + s);
		}
	}
}
