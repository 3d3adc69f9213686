using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	public class TransformerTests
	{
		// A consumer as a control writes it: it reads the fields and the items in OnReadData.
		private sealed class Consumer : DataConsumer
		{
			public DataFieldCollection Fields;
			public List<object> Items;

			protected override void OnReadData()
			{
				Fields = GetDataFields();
				Items = GetItems(Fields).Cast<object>().ToList();
			}

			protected override Control BindingControl { get { return null; } }
			protected override string DataMember { get { return null; } }
			protected override void OnDataChanged(object sender, ListChangedEventArgs e) { }
			public bool Failed { get { return Error; } }
			public List<object> Range(int start, int count, bool leaves) { return GetItemRange(start, count, leaves).Cast<object>().ToList(); }
		}

		readonly Consumer consumer = new Consumer();
		readonly AnalysisDataTransformer transformer = new AnalysisDataTransformer();
		readonly CountDataField count = new CountDataField();

		public TransformerTests()
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			var t = new DataTable("Sales");
			t.Columns.Add("Region", typeof(string));
			t.Columns.Add("Product", typeof(string));
			t.Columns.Add("Date", typeof(DateTime));
			t.Columns.Add("Amount", typeof(double));
			t.Columns.Add("Quantity", typeof(int));
			t.Rows.Add("East", "Widget", new DateTime(2024, 1, 5), 100.0, 1);
			t.Rows.Add("West", "Widget", new DateTime(2024, 1, 10), 300.0, 4);
			t.Rows.Add("East", "Gadget", new DateTime(2024, 1, 20), 250.0, 2);
			t.Rows.Add("North", "Gadget", new DateTime(2024, 2, 11), 80.0, 2);
			t.Rows.Add("East", "Widget", new DateTime(2024, 2, 3), 50.0, 2);
			t.Rows.Add("South", "Widget", new DateTime(2024, 3, 1), 30.0, 5);
			t.Rows.Add("West", "Gadget", new DateTime(2024, 3, 15), 120.0, 1);
			t.Rows.Add("South", "Gadget", new DateTime(2024, 3, 20), 45.0, 3);
			consumer.DataSource = t;
			consumer.FillFromSchema();
			consumer.DataFields.Add(count);
			consumer.Transformers.Add(transformer);
			Amount.AggregationMethod = NumericDataField.AggregationMethods.Sum;
			Quantity.AggregationMethod = NumericDataField.AggregationMethods.Average;
		}

		StringDataField Region { get { return (StringDataField)consumer.DataFields["Region"]; } }
		StringDataField Product { get { return (StringDataField)consumer.DataFields["Product"]; } }
		DateTimeDataField Date { get { return (DateTimeDataField)consumer.DataFields["Date"]; } }
		NumericDataField Amount { get { return (NumericDataField)consumer.DataFields["Amount"]; } }
		NumericDataField Quantity { get { return (NumericDataField)consumer.DataFields["Quantity"]; } }

		List<IDataGroup> Read()
		{
			consumer.ReadData();
			Assert.False(consumer.Failed);
			return consumer.Items.Cast<IDataGroup>().ToList();
		}

		// Title, summed amount, averaged quantity and row count of each group.
		string Row(IDataGroup g)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}: {1} {2:0.##} {3}", g.Title, Amount.GetValue(g), Quantity.GetValue(g), count.GetValue(g));
		}

		[Fact]
		public void GroupsRowsAndAggregatesTheOtherFields()
		{
			transformer.Grouping.Add(Region);
			Assert.Equal(new[] { "East: 400 1.67 3", "North: 80 2 1", "South: 75 4 2", "West: 420 2.5 2" },
				Read().Select(Row).ToArray());

			// By month of the date.
			transformer.Grouping.Clear();
			Date.GroupMembership = DateTimeDataField.GroupMemberships.Month;
			transformer.Grouping.Add(Date);
			Assert.Equal(new[] { "2024 January: 650 2.33 3", "2024 February: 130 2 2", "2024 March: 195 3 3" },
				Read().Select(Row).ToArray());

			// By amount, in intervals of 100 from 0, titled by their bounds.
			transformer.Grouping.Clear();
			var intervals = NumericDataField.GroupMemberships.FixedSizeInterval;
			intervals.Size = 100;
			intervals.Origin = 0;
			intervals.Title = "{From} - {To}";
			Amount.GroupMembership = intervals;
			transformer.Grouping.Add(Amount);
			Assert.Equal(new[] { "0.00 - 100.00: 205 3 4", "100.00 - 200.00: 220 1 2", "200.00 - 300.00: 250 2 1", "300.00 - 400.00: 300 4 1" },
				Read().Select(Row).ToArray());
		}

		[Fact]
		public void PivotingGivesAColumnPerProduct()
		{
			transformer.Grouping.Add(Region);
			transformer.Pivoting.Add(Product);
			List<IDataGroup> rows = Read();
			// One column of summed amounts per product, named by the product.
			PropertyDescriptor[] columns = ((IDataFieldEx)Amount).PropertyDescriptors;
			Assert.Equal(new[] { "Gadget", "Widget" }, columns.Select(c => c.Name).ToArray());
			Assert.Equal(new[] { "East: 250 150", "North: 80 ", "South: 45 30", "West: 120 300" },
				rows.Select(r => r.Title + ": " + string.Join(" ", columns.Select(c => c.GetValue(r)))).ToArray());
			// The consumer reads a record's cell by column.
			var west = rows.FindIndex(r => r.Title == "West");
			Assert.Equal(300.0, Amount.GetValue(consumer.GetDataItem(west, 1)));
			// Every record has a cell per product: North, which has Gadget only, has none in Widget's.
			var north = rows.FindIndex(r => r.Title == "North");
			Assert.Equal(2, ((IColumnarDataGroup)rows[north]).PivotCount);
			Assert.Equal(80.0, Amount.GetValue(consumer.GetDataItem(north, 0)));
			Assert.Null(consumer.GetDataItem(north, 1));
		}

		[Fact]
		public void FiltersSortsKeepsTheTopGroupsAndPages()
		{
			// Rows before 15 March; groups with more than 70 in all, by summed amount descending.
			transformer.ItemsFilter = new TreeFilteringCondition { Tree = new DateTimeLessThan(Date, new DateTime(2024, 3, 15)) };
			transformer.GroupsFilter = new TreeFilteringCondition { Tree = new NumericGreaterThan(Amount, 70.0) };
			transformer.Grouping.Add(Region);
			Amount.SortDirection = SortDirection.Descending;
			transformer.Sorting.Add(Amount);
			Assert.Equal(new[] { "East: 400 1.67 3", "West: 300 4 1", "North: 80 2 1" }, Read().Select(Row).ToArray());

			// The two largest, and the rest gathered under "Others".
			transformer.ThresholdGroupFilter = new TreeFilteringCondition { Tree = new NumericLessThan(Amount, 300.0) };
			transformer.ThresholdGroupTitle = "Others";
			transformer.Top = 2;
			Assert.Equal(new[] { "East: 400 1.67 3", "West: 300 4 1" }, Read().Select(Row).ToArray());
			Assert.Equal(new[] { "West: 300 4 1", "Others: 80 2 1" }, consumer.Range(1, 5, false).Cast<IDataGroup>().Select(Row).ToArray());
			// A page that starts past the last group is empty.
			Assert.Empty(consumer.Range(10, 2, false));

			// A page of leaf rows, ordered by region, then amount descending.
			Assert.Equal(new object[] { 100.0, 50.0, 80.0 }, consumer.Range(1, 3, true).Select(r => Amount.GetValue(r)).ToArray());
		}

		[Fact]
		public void NestedGroupsRereadsAndLeafRangesKeepTheirSettings()
		{
			// Two levels: the groups of the deepest level are the rows, each under its region.
			transformer.Grouping.Add(Region);
			transformer.Grouping.Add(Product);
			List<IDataGroup> rows = Read();
			Assert.Equal(new[] { "East/Gadget 250", "East/Widget 150", "North/Gadget 80", "South/Gadget 45", "South/Widget 30", "West/Gadget 120", "West/Widget 300" },
				rows.Select(g => ((IDataGroupItem)g).Parent.Title + "/" + g.Title + " " + Amount.GetValue(g)).ToArray());
			IDataGroup east = ((IDataGroupItem)rows[0]).Parent;
			Assert.Equal(new object[] { "East", 400.0, 2 }, new[] { east.Title, Amount.GetValue(east), east.Count });

			// Read again, the threshold group is built afresh, not added to the one of the last read.
			transformer.Grouping.Remove(Product);
			transformer.ThresholdGroupFilter = new TreeFilteringCondition { Tree = new NumericLessThan(Amount, 100.0) };
			transformer.ThresholdGroupTitle = "Others";
			Read();
			Assert.Equal(new[] { "East: 400 1.67 3", "West: 420 2.5 2", "Others: 155 3 3" }, Read().Select(Row).ToArray());

			// A grouping field already in Sorting keeps its place, and its direction, after a range of leaf rows.
			Region.SortDirection = SortDirection.Descending;
			transformer.Sorting.Add(Region);
			Assert.Equal(new object[] { "West", "West", "South" }, consumer.Range(0, 3, true).Select(r => Region.GetValue(r)).ToArray());
			Assert.Equal(new[] { Region }, transformer.Sorting.Cast<DataField>().ToArray());
			Assert.Equal(new[] { "West", "Others", "East" }, Read().Select(g => g.Title).ToArray());
		}
	}
}
