using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	public class ProviderTests
	{
		// A consumer as a grid or chart control writes it: it reads the fields and the rows in OnReadData.
		private sealed class Consumer : DataConsumer
		{
			public Control Control;
			public string Member;
			public int Changes;
			public DataFieldCollection Fields;
			public List<object[]> Rows;
			public int Count;

			protected override void OnReadData()
			{
				Fields = GetDataFields();
				Rows = new List<object[]>();
				foreach (object item in GetItems(Fields))
					Rows.Add(Fields.Cast<DataField>().Select(f => f.GetValue(item)).ToArray());
				Count = GetItemCount();
			}

			protected override Control BindingControl { get { return Control; } }
			protected override string DataMember { get { return Member; } }
			protected override void OnDataChanged(object sender, ListChangedEventArgs e) { Changes++; }
			public bool Failed { get { return Error; } }
			public Internal.IDataProvider Provider { get { return DataProvider; } }
			public int RangeCount(int start, int count) { return GetItemRange(start, count, false).Cast<object>().Count(); }
		}

		private sealed class StringTable : IStringAmbient
		{
			public CultureInfo Culture { get { return CultureInfo.InvariantCulture; } }
			public string GetStringFromTable(string key) { return "table:" + key; }
		}

		public class Item
		{
			public string Name { get; set; }
			public int Amount { get; set; }
		}

		private static DataTable Table(string name)
		{
			var table = new DataTable(name);
			table.Columns.Add("Name", typeof(string));
			table.Columns.Add("Amount", typeof(double));
			table.Columns.Add("Date", typeof(DateTime));
			table.Columns.Add("Span", typeof(TimeSpan));
			table.Columns.Add("Flag", typeof(bool));
			table.Columns.Add("Picture", typeof(Image));
			table.Rows.Add("a", 1.5, new DateTime(2020, 1, 2), TimeSpan.FromHours(1), true, null);
			table.Rows.Add("b", 2.5, new DateTime(2021, 3, 4), TimeSpan.FromHours(2), false, null);
			return table;
		}

		private static Consumer Read(object source, string member = null, Control control = null)
		{
			var consumer = new Consumer { DataSource = source, Member = member, Control = control };
			consumer.ReadData();
			Assert.False(consumer.Failed);
			return consumer;
		}

		[Fact]
		public void ConsumerReadsEveryKindOfSource()
		{
			// DataTable: field types from the schema, count and items by index.
			DataTable table = Table("T");
			Consumer consumer = Read(table);
			Assert.Equal(new[] { typeof(StringDataField), typeof(NumericDataField), typeof(DateTimeDataField), typeof(TimeSpanDataField), typeof(BooleanDataField), typeof(ImageDataField) },
				consumer.Fields.Cast<DataField>().Select(f => f.GetType()).ToArray());
			Assert.Equal(2, consumer.Count);
			Assert.Equal(new object[] { "b", 2.5, new DateTime(2021, 3, 4), TimeSpan.FromHours(2), false, null }, consumer.Rows[1]);
			Assert.Equal("b", consumer.Fields[0].GetValue(consumer.GetDataItem(1, 0)));

			// A changed row of the bound table reaches OnDataChanged.
			table.Rows[0]["Name"] = "z";
			Assert.True(consumer.Changes > 0);

			// FillFromSchema fills the fields without reading.
			var schemaOnly = new Consumer { DataSource = Table("T") };
			schemaOnly.FillFromSchema();
			Assert.Equal(6, schemaOnly.DataFields.Count);

			// DataSet: without a DataMember its first table, with one the named table.
			var set = new DataSet();
			set.Tables.Add(Table("First"));
			DataTable second = set.Tables.Add("Second");
			second.Columns.Add("Code", typeof(int));
			second.Rows.Add(7);
			consumer = Read(set);
			Assert.Equal("a", consumer.Rows[0][0]);
			set.Tables[0].Rows[1].Delete();
			Assert.True(consumer.Changes > 0);
			consumer = Read(set, "Second");
			Assert.Equal(1, consumer.Count);
			Assert.Equal(7, consumer.Rows[0][0]);

			// DataView: the rows the view shows.
			consumer = Read(new DataView(Table("T"), "Name = 'b'", null, DataViewRowState.CurrentRows));
			Assert.Equal(1, consumer.Count);
			Assert.Equal("b", consumer.Rows[0][0]);

			// IDataReader: rows read once, in order.
			consumer = Read(Table("T").CreateDataReader());
			Assert.Equal(new[] { "a", "b" }, consumer.Rows.Select(r => r[0]).ToArray());

			// BindingSource through the control's binding context.
			var control = new Control { BindingContext = new BindingContext() };
			consumer = Read(new BindingSource(Table("T"), null), null, control);
			Assert.Equal(2, consumer.Count);
			Assert.Equal(1.5, consumer.Rows[0][1]);
			((DataView)((BindingSource)consumer.DataSource).List).Table.Rows[0]["Amount"] = 3.0;
			Assert.True(consumer.Changes > 0);
			// An empty list of simple values has no columns.
			Assert.Empty(Read(new BindingSource(new List<int>(), null), null, control).Fields);

			// A list of objects, a LINQ query over it and an IQueryable: the item properties are the columns.
			var list = new List<Item> { new Item { Name = "x", Amount = 1 }, new Item { Name = "y", Amount = 2 } };
			consumer = Read(list);
			Assert.Equal(2, consumer.Count);
			Assert.Equal(new object[] { "y", 2 }, consumer.Rows[1]);
			// A range is taken from the items, also once the (empty) transformer list was read.
			Assert.Empty(consumer.Transformers);
			Assert.Equal(1, consumer.RangeCount(1, 5));
			consumer = Read(list.Where(i => i.Amount > 1).Select(i => new { i.Name, Double = i.Amount * 2 }));
			Assert.Equal(1, consumer.Count);
			Assert.Equal(new object[] { "y", 4 }, consumer.Rows[0]);
			Assert.IsType<NumericDataField>(consumer.Fields[1]);
			consumer = Read(list.AsQueryable());
			Assert.Equal(2, consumer.Count);
			Assert.Equal("x", consumer.Fields[0].GetValue(consumer.GetDataItem(0, 0)));
		}

		[Fact]
		public void DataTableProviderServesABareTableAndLeavesOutDeletedRows()
		{
			// A bare table gets its own provider: the column's caption is the field's display name.
			DataTable table = Table("T");
			table.Columns["Amount"].Caption = "Unit price";
			Consumer consumer = Read(table);
			Assert.IsType<DataTableProvider>(consumer.Provider);
			Assert.Equal("Unit price", consumer.Fields[1].DisplayName);

			// A row deleted from an accepted table is left out of the next read; enumeration,
			// count, index and range agree. An added row reads as before.
			var set = new DataSet();
			set.Tables.Add(Table("T"));
			set.Tables[0].Rows.Add("c", 3.5, new DateTime(2022, 5, 6), TimeSpan.Zero, true, null);
			set.AcceptChanges();
			consumer = Read(set);
			set.Tables[0].Rows[0].Delete();
			Assert.True(consumer.Changes > 0);
			consumer.ReadData();
			Assert.False(consumer.Failed);
			Assert.Equal(new[] { "b", "c" }, consumer.Rows.Select(r => r[0]).ToArray());
			Assert.Equal(2, consumer.Count);
			Assert.Equal("c", consumer.Fields[0].GetValue(consumer.GetDataItem(1, 0)));
			Assert.Equal(1, consumer.RangeCount(1, 5));
			set.Tables[0].Rows.Add("d", 4.5, new DateTime(2023, 7, 8), TimeSpan.Zero, false, null);
			consumer.ReadData();
			Assert.Equal(new[] { "b", "c", "d" }, consumer.Rows.Select(r => r[0]).ToArray());
		}

		private const string Xml =
			"<DATA><COLUMNS><COLUMN NAME='Name' TYPE='string' DESCRIPTION='The name'/><COLUMN NAME='Count' TYPE='integer'/>" +
			"<COLUMN NAME='When' TYPE='Date'/></COLUMNS>" +
			"<ROW Name='a'><Count>1</Count><When>1/2/2020</When></ROW><ROW Name='b'><Count>2</Count><When>12/31/2021</When></ROW></DATA>";

		[Fact]
		public void XmlProviderReadsColumnsAndRows()
		{
			var provider = new XmlDataProvider();
			provider.LoadXml(Xml);
			var consumer = new Consumer { DataSource = provider };
			((IRequireStringAmbient)consumer).SetAmbient(new StringTable());
			consumer.ReadData();
			Assert.False(consumer.Failed);
			Assert.Equal(new[] { typeof(string), typeof(int), typeof(DateTime) }, consumer.Fields.Cast<DataField>().Select(f => f.Type).ToArray());
			Assert.Equal(2, consumer.Count);
			Assert.Equal(new object[] { "b", 2, new DateTime(2021, 12, 31) }, consumer.Rows[1]);

			// Rows from a node list: columns from the document, the rows the list holds.
			var doc = new XmlDocument();
			doc.LoadXml(Xml);
			provider.Load(doc.SelectNodes("/DATA/ROW[Count > 1]"));
			consumer.ReadData();
			Assert.Equal(1, consumer.Count);
			Assert.Equal("b", consumer.Rows[0][0]);

			// Nodes from a sequence: a COLUMNS node and ROW nodes.
			var nodes = new XmlDataProvider();
			nodes.Load(doc.DocumentElement.ChildNodes.Cast<XmlNode>().ToList());
			consumer = Read(nodes);
			Assert.Equal(2, consumer.Count);
			Assert.Equal(new object[] { "a", 1, new DateTime(2020, 1, 2) }, consumer.Rows[0]);

			// An unknown column type: the message comes from the string table.
			var unknown = new XmlDataProvider();
			unknown.LoadXml("<DATA><COLUMNS><COLUMN NAME='Price' TYPE='money'/></COLUMNS><ROW><Price>1</Price></ROW></DATA>");
			consumer = new Consumer { DataSource = unknown };
			((IRequireStringAmbient)consumer).SetAmbient(new StringTable());
			Assert.Equal("table:InvalidColumnType", Assert.Throws<Exception>(() => consumer.FillFromSchema()).Message);
		}
	}
}
