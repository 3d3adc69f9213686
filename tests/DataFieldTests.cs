/*
 * Tests data fields built from the columns of a three-row DataTable and read through a minimal
 * DataConsumer subclass that counts change notifications. The constructor sets the invariant
 * culture, fills the consumer's field collection from the table schema and captures the data items
 * once, so each test reads rows[0] to rows[2] in table order. Save and Load send a field through
 * XmlPersistWriter and XmlPersistReader so persistence can be checked with either load style. The
 * tests cover formatting, null handling, comparison, collection ownership, grouping titles and
 * interval membership, and they check that edits to a field or grouping reach the consumer as a
 * change count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	/// <summary>
	/// DataField, its groupings and DataFieldCollection, read through a consumer of a DataTable.
	/// </summary>
	public class DataFieldTests
	{
		/// <summary>
		/// OnReadData does nothing and OnDataChanged only increments Changes. The tests reset
		/// Changes to zero before an edit and compare it afterwards, so each notification that
		/// reaches the consumer counts once.
		/// </summary>
		class Consumer : DataConsumer
		{
			public int Changes;
			protected override void OnReadData() { }
			protected override Control BindingControl { get { return null; } }
			protected override string DataMember { get { return null; } }
			protected override void OnDataChanged(object sender, ListChangedEventArgs e) { Changes++; }
		}

		readonly Consumer consumer = new Consumer();
		readonly List<object> rows;

		public DataFieldTests()
		{
			// This is set before FillFromSchema, so fields without their own Culture use invariant
			// formatting. The defaults test relies on it when it expects "1234.50" and the
			// invariant culture object itself.
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			var t = new DataTable("Sales");
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Amount", typeof(double));
			t.Columns.Add("When", typeof(DateTime));
			t.Columns.Add("Paid", typeof(bool));
			t.Columns.Add("Took", typeof(TimeSpan));
			t.Columns.Add("Picture", typeof(byte[]));
			t.Columns.Add("Key", typeof(Guid));
			// Row 0 fills every column. Row 1 has a null Amount and When, so null handling can be
			// checked. Row 2 has Amount 30, which sits exactly on a boundary for size-10
			// intervals.
			t.Rows.Add("anna", 1234.5, new DateTime(2020, 3, 2), true, TimeSpan.FromHours(1), null, Guid.Empty);
			t.Rows.Add("Bob", DBNull.Value, DBNull.Value, false, TimeSpan.Zero, null, Guid.Empty);
			t.Rows.Add("carl", 30.0, new DateTime(2020, 3, 3), false, TimeSpan.Zero, null, Guid.Empty);
			consumer.DataSource = t;
			consumer.FillFromSchema();
			// The items are captured once after the schema fill, and their index order matches the
			// order in which the rows were added above.
			rows = consumer.GetDataItems().Cast<object>().ToList();
		}

		/// <summary>
		/// Returns null for an id with no field, as the "Key" and "Nope" lookups expect.
		/// </summary>
		DataField Field(string id) { return consumer.DataFields[id]; }

		/// <summary>
		/// The XmlWriter is disposed before ToString, so its buffered output has been flushed into
		/// the StringWriter.
		/// </summary>
		static string Save(DataField field)
		{
			var text = new StringWriter();
			using (var xml = XmlWriter.Create(text))
				new XmlPersistWriter(xml).WriteObject("Field", field, null);
			return text.ToString();
		}

		/// <summary>
		/// The style decides whether settings absent from the XML are reset (None) or left as they
		/// are (ApplyProperties).
		/// </summary>
		static void Load(DataField field, string saved, PersistStyle style)
		{
			var document = new XmlDocument();
			document.LoadXml(saved);
			((IPersistable)field).Load(new XmlPersistReader(document.DocumentElement, style));
		}

		[Fact]
		public void FieldReadFromDataTableRowFormatsValueAndNullAsItsSettingsSay()
		{
			var amount = Field("Amount");
			amount.Format = "N1";
			amount.Culture = CultureInfo.GetCultureInfo("de-DE");

			// With de-DE and N1, 1234.5 gets a dot as its group separator and a comma as its
			// decimal separator.
			Assert.Equal("1.234,5", amount.FormatValue(amount.GetValue(rows[0])));
			// Under the default null usage, row 1's DBNull formats as an empty string. After
			// AssumeValue with 0.0, the same row formats as "0,0".
			Assert.Equal("", amount.FormatValue(amount.GetValue(rows[1])));
			amount.NullUsage = NullUsage.AssumeValue;
			amount.NullValue = 0.0;
			Assert.Equal("0,0", amount.FormatValue(amount.GetValue(rows[1])));

			var when = Field("When");
			when.Format = "yyyy-MM-dd";
			Assert.Equal("2020-03-02", when.FormatValue(when.GetValue(rows[0])));
			Assert.Equal("anna", Field("Name").FormatValue(Field("Name").GetValue(rows[0])));
		}

		[Fact]
		public void FillFromSchemaGivesTheFieldTypePerColumnAndDefaults()
		{
			Assert.IsType<StringDataField>(Field("Name"));
			Assert.IsType<NumericDataField>(Field("Amount"));
			Assert.IsType<DateTimeDataField>(Field("When"));
			Assert.IsType<BooleanDataField>(Field("Paid"));
			Assert.IsType<TimeSpanDataField>(Field("Took"));
			Assert.IsType<ImageDataField>(Field("Picture"));
			// The Guid column yields no field, so the lookup returns null.
			Assert.Null(Field("Key"));

			// Unset settings fall back: ID and DisplayName to the path, Format to the type's
			// default, Culture to the current one, IsMeasure to the type's default.
			var amount = Field("Amount");
			Assert.Equal("Amount", amount.DisplayName);
			// Under the invariant culture, the default F2 pads 1234.5 to two decimals.
			Assert.Equal("F2", amount.Format);
			Assert.Equal("1234.50", amount.FormatValue(1234.5));
			Assert.Same(CultureInfo.InvariantCulture, amount.Culture);
			Assert.True(amount.IsMeasure);
			Assert.False(Field("Name").IsMeasure);
			// The byte[] image field cannot be grouped by, while the string field can.
			Assert.False(Field("Picture").CanGroupBy);
			Assert.True(Field("Name").CanGroupBy);
		}

		[Fact]
		public void CompareSortsNullsFirstAndUsesNullValueAndCulture()
		{
			IComparer amount = Field("Amount");
			// Null sorts below any number, even a negative one, and DBNull and null compare as
			// equal.
			Assert.True(amount.Compare(null, -5.0) < 0);
			Assert.True(amount.Compare(2.0, DBNull.Value) > 0);
			Assert.Equal(0, amount.Compare(DBNull.Value, null));
			Assert.True(amount.Compare(30.0, 1234.5) < 0);

			Field("Amount").NullUsage = NullUsage.AssumeValue;
			Field("Amount").NullValue = 100.0;
			// With AssumeValue and 100, null compares as 100, so it now sorts above 30.
			Assert.True(amount.Compare(null, 30.0) > 0);

			// A culture comparison, not an ordinal one: "anna" < "Bob" < "carl".
			IComparer name = Field("Name");
			// An ordinal sort would put "Bob" first, because uppercase letters order before
			// lowercase ones.
			var names = rows.Select(r => Field("Name").GetValue(r)).ToList();
			names.Sort(name.Compare);
			Assert.Equal(new object[] { "anna", "Bob", "carl" }, names);
		}

		[Fact]
		public void CollectionFindsByIdAndOwnsOnlyItsOwnFields()
		{
			var fields = consumer.DataFields;
			var name = fields["Name"];
			Assert.Same(name, fields.Find("Name"));
			Assert.Null(fields["Nope"]);

			// A collection without a container (a transformer's grouping) only refers to the
			// field: the field still reports its changes to the consumer.
			var transformer = new AnalysisDataTransformer();
			// Adding the field to the transformer's grouping and removing it again must leave the
			// field's link to the consumer intact.
			transformer.Grouping.Add(name);
			transformer.Grouping.Remove(name);
			consumer.Changes = 0;
			name.Format = "x";
			Assert.Equal(1, consumer.Changes);

			// A field removed from the consumer's collection no longer reports to it.
			fields.Remove(name);
			// The count stays at 1 because the removed field is no longer attached to the
			// consumer.
			name.Format = "y";
			Assert.Equal(1, consumer.Changes);

			// The test expects Restore to put the consumer's own "Amount" instance into the slot
			// that refers to "Amount", even though the placeholder there is a StringDataField.
			var copy = new DataFieldCollection();
			copy.Add(new StringDataField { DataPath = "Amount" });
			copy.Restore(fields);
			Assert.Same(fields["Amount"], copy[0]);
		}

		[Fact]
		public void EqualValueGroupingGroupsByValueWithFormattedTitlesAndNotifies()
		{
			var name = Field("Name");
			var grouping = StringDataField.GroupMemberships.EqualValue;
			consumer.Changes = 0;
			name.GroupMembership = grouping;
			Field("Paid").GroupMembership = BooleanDataField.GroupMemberships.Constant;
			// Each of the two assignments raises one notification.
			Assert.Equal(2, consumer.Changes);

			var group = name.GroupMembership.CreateGroupFromValue("Bob", SortDirection.Ascending, consumer.DataFields);
			Assert.Equal("Bob", group.Title);
			Assert.True(group.Belongs("Bob"));
			Assert.False(group.Belongs("anna"));
			var nulls = name.GroupMembership.CreateGroupFromValue(null, SortDirection.Ascending, consumer.DataFields);
			// The group made from null takes the fixed title and admits only null.
			Assert.Equal("Null values", nulls.Title);
			Assert.True(nulls.Belongs(null));
			Assert.False(nulls.Belongs("Bob"));
			Assert.Contains("Key", grouping.GetAvailableMacros());

			consumer.Changes = 0;
			// Editing the title of a grouping that is already assigned raises a notification. The
			// {Key} macro is then filled with the formatted value, so "carl" gives "Name: carl".
			grouping.Title = "Name: {Key}";
			Assert.Equal(1, consumer.Changes);
			Assert.Equal("Name: carl", name.GroupMembership.CreateGroupFromValue("carl", SortDirection.Ascending, consumer.DataFields).Title);
		}

		[Fact]
		public void FixedSizeIntervalPutsBoundaryIntoUpperIntervalInMemoryAndInExpression()
		{
			var amount = (NumericDataField)Field("Amount");
			var grouping = NumericDataField.GroupMemberships.FixedSizeInterval;
			// With size 10, a value v falls into the interval that starts at the largest multiple
			// of 10 not above v. For example, 25 falls into [20, 30).
			grouping.Size = 10;
			grouping.Title = "{From} - {To}";
			amount.GroupMembership = grouping;

			// Right end open (the default): 30 starts [30, 40).
			var group = amount.GroupMembership.CreateGroupFromValue(30.0, SortDirection.Ascending, consumer.DataFields);
			// Both bounds use the field's default format F2.
			Assert.Equal("30.00 - 40.00", group.Title);
			Assert.True(group.Belongs(30.0));
			Assert.False(group.Belongs(40.0));

			bool supported;
			// The expression gives each row its interval start: row 2's 30 stays 30, and row 0's
			// 1234.5 drops to 1230.
			var expression = (TreeGroupingExpression)amount.GroupMembership.GetGroupExpression(consumer.DataFields, SortDirection.Ascending, out supported);
			Assert.True(supported);
			Assert.Equal(30.0, Convert.ToDouble(expression.Tree.GetValue(rows[2])));
			Assert.Equal(1230.0, Convert.ToDouble(expression.Tree.GetValue(rows[0])));

			// Descending groups still name their lower bound first.
			var down = amount.GroupMembership.CreateGroupFromValue(25.0, SortDirection.Descending, consumer.DataFields);
			Assert.Equal("20.00 - 30.00", down.Title);
		}

		[Fact]
		public void ExtremeValuesBelongToTheOuterIntervalsInBothDirections()
		{
			var amount = Field("Amount");
			var grouping = NumericDataField.GroupMemberships.VariableSizeInterval;
			grouping.Intervals.Add(new DataField.IntervalDefinition<double> { Size = 10 });
			amount.GroupMembership = grouping;
			// These loops cover all eight combinations of open end point, direction and extreme
			// value, and the message names the combination that fails.
			foreach (EndPoint open in new[] { EndPoint.Right, EndPoint.Left })
				foreach (SortDirection direction in new[] { SortDirection.Ascending, SortDirection.Descending })
					foreach (double extreme in new[] { double.MinValue, double.MaxValue })
					{
						// OpenEndPoint is set before each group is created, so every combination
						// is built under its own setting.
						grouping.OpenEndPoint = open;
						var group = amount.GroupMembership.CreateGroupFromValue(extreme, direction, consumer.DataFields);
						Assert.True(group.Belongs(extreme), string.Format("{0} {1} {2}", open, direction, extreme));
					}
		}

		[Fact]
		public void SettingsAndIntervalsSurviveSaveAndLoad()
		{
			var amount = Field("Amount");
			amount.Format = "N3";
			amount.NullUsage = NullUsage.AssumeValue;
			amount.Culture = CultureInfo.GetCultureInfo("fr-FR");
			amount.Visible = false;
			var grouping = NumericDataField.GroupMemberships.VariableSizeInterval;
			grouping.Intervals.Add(new DataField.IntervalDefinition<double> { Size = 10 });
			grouping.Intervals.Add(new DataField.IntervalDefinition<double> { Size = 5, Title = "small" });
			amount.GroupMembership = grouping;
			string saved = Save(amount);

			var loaded = new NumericDataField();
			// Format is set to something else before the load, so the assertion shows that the
			// loaded value replaced it.
			loaded.Format = "C0";
			Load(loaded, saved, PersistStyle.None);
			Assert.Equal("N3", loaded.Format);
			Assert.Equal("Amount", loaded.DataPath);
			Assert.Equal(NullUsage.AssumeValue, loaded.NullUsage);
			Assert.Equal("fr-FR", loaded.Culture.Name);
			Assert.False(loaded.Visible);
			var intervals = ((NumericDataField.VariableSizeIntervalGrouping)loaded.GroupMembership).Intervals;
			// The intervals keep their order and sizes, and the second keeps its title.
			Assert.Equal(new[] { 10.0, 5.0 }, intervals.Select(i => i.Size));
			Assert.Equal("small", intervals[1].Title);

			// A full load resets what the stream lacks; applying properties keeps it.
			string plain = Save(new NumericDataField());
			// plain holds an untouched field, so ApplyProperties leaves the N3 loaded earlier in
			// place.
			Load(loaded, plain, PersistStyle.ApplyProperties);
			Assert.Equal("N3", loaded.Format);
			// A None load resets Format to DefaultFormat, DataPath to null and Visible to true.
			Load(loaded, plain, PersistStyle.None);
			Assert.Equal(loaded.DefaultFormat, loaded.Format);
			Assert.Null(loaded.DataPath);
			Assert.True(loaded.Visible);
		}

		[Fact]
		public void IntervalEditedAfterLoadReachesTheConsumer()
		{
			// The grouping is saved on its own and loaded into a fresh instance with the reader's
			// default style.
			var grouping = NumericDataField.GroupMemberships.VariableSizeInterval;
			grouping.Intervals.Add(new DataField.IntervalDefinition<double> { Size = 10 });
			var text = new StringWriter();
			using (var xml = XmlWriter.Create(text))
				new XmlPersistWriter(xml).WriteObject("Grouping", grouping, null);
			var document = new XmlDocument();
			document.LoadXml(text.ToString());
			var loaded = new NumericDataField.VariableSizeIntervalGrouping();
			((IPersistable)loaded).Load(new XmlPersistReader(document.DocumentElement));

			// Assigning the loaded grouping to the field attaches it, so edits to its intervals
			// afterwards reach the consumer.
			Field("Amount").GroupMembership = loaded;
			consumer.Changes = 0;
			loaded.Intervals[0].Size = 20;
			Assert.Equal(1, consumer.Changes);
			// After the size becomes 20, the group for 5 spans [0, 20): 15 is inside it and 21 is
			// not.
			var group = Field("Amount").GroupMembership.CreateGroupFromValue(5.0, SortDirection.Ascending, consumer.DataFields);
			Assert.True(group.Belongs(15.0));
			Assert.False(group.Belongs(21.0));

			// The expression for a provider gives the same interval start: 30 lies in [20, 35).
			loaded.Intervals.Add(new DataField.IntervalDefinition<double> { Size = 15 });
			bool supported;
			var expression = (TreeGroupingExpression)Field("Amount").GroupMembership.GetGroupExpression(consumer.DataFields, SortDirection.Ascending, out supported);
			// The second interval starts where the first interval of size 20 ends.
			Assert.Equal(20.0, Convert.ToDouble(expression.Tree.GetValue(rows[2])));
			var thirty = Field("Amount").GroupMembership.CreateGroupFromValue(30.0, SortDirection.Ascending, consumer.DataFields);
			Assert.True(thirty.Belongs(20.0));
			// 35 is the open right end of that interval, so it falls outside.
			Assert.False(thirty.Belongs(35.0));
		}
	}
}
