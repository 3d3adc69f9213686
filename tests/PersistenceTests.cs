/*
 * Builds a consumer over a small sales table and gives its fields formats, groupings and an
 * analysis transformer. It saves the consumer to XML with XmlPersistWriter and loads that XML into
 * a fresh consumer with XmlPersistReader. Save and Load are the only link between the two: Save
 * writes one "Consumer" element, and Load reads from the document element. Rows flattens a
 * consumer's output into strings, so the rows before saving and after loading can be compared
 * directly. The tests check the settings, the sort order of groups, and that defaults are left out
 * of the XML and come back when missing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	/// <summary>
	/// A consumer with its fields and transformer saved to XML and loaded into a new consumer.
	/// </summary>
	public class PersistenceTests
	{
		/// <summary>
		/// The overrides are empty or return null, so this consumer has no binding control or data
		/// member and ignores change notifications; its rows come only from GetDataItems, through
		/// Rows.
		/// </summary>
		class Consumer : DataConsumer
		{
			protected override void OnReadData() { }
			protected override Control BindingControl { get { return null; } }
			protected override string DataMember { get { return null; } }
			protected override void OnDataChanged(object sender, ListChangedEventArgs e) { }
		}

		/// <summary>
		/// Dates are set relative to today so the "since the first of this month" filter keeps some
		/// rows: anna is the day before and eve 40 days before, both outside it; bob, carl and dora
		/// are inside.
		/// </summary>
		static readonly DateTime StartOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

		static DataTable Table()
		{
			var t = new DataTable("Sales");
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Amount", typeof(double));
			t.Columns.Add("When", typeof(DateTime));
			t.Rows.Add("anna", 15.0, StartOfMonth.AddDays(-1));
			t.Rows.Add("bob", 20.0, StartOfMonth);
			t.Rows.Add("carl", 35.0, StartOfMonth.AddHours(5));
			t.Rows.Add("dora", 5.0, StartOfMonth.AddHours(6));
			t.Rows.Add("eve", 42.0, StartOfMonth.AddDays(-40));
			return t;
		}

		/// <summary>
		/// The XmlWriter is disposed before ToString so its buffered output is flushed into the
		/// StringWriter.
		/// </summary>
		static string Save(IPersistable settings)
		{
			var text = new StringWriter();
			using (var xml = XmlWriter.Create(text))
				new XmlPersistWriter(xml).WriteObject("Consumer", settings, null);
			return text.ToString();
		}

		/// <summary>
		/// The document element is the "Consumer" element that Save wrote, so the settings are read
		/// from the level they were written at.
		/// </summary>
		static void Load(IPersistable settings, string saved)
		{
			var document = new XmlDocument();
			document.LoadXml(saved);
			settings.Load(new XmlPersistReader(document.DocumentElement));
		}

		/// <summary>
		/// A group reads as "title:count", for example "early:1"; any other item reads as its
		/// formatted field values joined by "|".
		/// </summary>
		static string[] Rows(DataConsumer consumer)
		{
			return consumer.GetDataItems().Cast<object>().Select(r =>
			{
				var group = r as IDataGroup;
				if (group != null)
					return group.Title + ":" + group.Count;
				return string.Join("|", consumer.DataFields.Cast<DataField>().Select(f => f.FormatValue(f.GetValue(r))));
			}).ToArray();
		}

		[Fact]
		public void ConsumerSettingsSavedToXmlLoadIntoANewConsumerAndReadTheSameRows()
		{
			// With the invariant culture, numbers and dates in the XML and in the row strings do
			// not depend on the machine's culture.
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			var consumer = new Consumer { DataSource = Table() };
			consumer.FillFromSchema();
			var name = (StringDataField)consumer.DataFields["Name"];
			var amount = (NumericDataField)consumer.DataFields["Amount"];
			var when = (DateTimeDataField)consumer.DataFields["When"];
			amount.Format = "N1";
			amount.DisplayName = "Sum";
			amount.AggregationMethod = NumericDataField.AggregationMethods.Sum;
			amount.SortDirection = SortDirection.Descending;
			var interval = NumericDataField.GroupMemberships.FixedSizeInterval;
			interval.Size = 10;
			interval.Origin = 5;
			amount.GroupMembership = interval;
			var list = StringDataField.GroupMemberships.ListOfValues;
			list.List.Add(new StringDataField.ListOfValuesItem("early", "anna", "bob"));
			name.GroupMembership = list;
			var month = DateTimeDataField.GroupMemberships.Month;
			month.MergeYears = true;
			when.GroupMembership = month;

			var transformer = new AnalysisDataTransformer();
			transformer.Grouping.Add(name);
			// The date leaf is today moved back by Day - 1 days, which is the first of this month;
			// on the 17th the offset is 16 days.
			transformer.ItemsFilter = new TreeFilteringCondition
			{
				Tree = new And(new NumericGreaterThan((NumericLeaf)amount, (NumericLeaf)10.0),
					new DateTimeGreaterThanEqual((DateTimeLeaf)when, new VariableDateTime
					{
						DateType = VariableDateTimeLeaf.VariableDateType.Today,
						Offset = new DateTimeSpan { Days = DateTime.Today.Day - 1 },
						OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past
					}.GetLeaf()))
			};
			// The filter keeps bob (20) and carl (35): dora fails the amount test, and anna and
			// eve fail the date test. Grouping by name puts bob under "early" and carl under his
			// own name, so Top 2 keeps both groups.
			transformer.Top = 2;
			consumer.Transformers.Add(transformer);
			string[] rows = Rows(consumer);
			Assert.Equal(new[] { "carl:1", "early:1" }, rows);
			string saved = Save(consumer);

			var loaded = new Consumer { DataSource = Table() };
			// FillFromSchema is not called here, so the fields and their order can come only from
			// the saved XML.
			Load(loaded, saved);

			Assert.Equal(new[] { "Name", "Amount", "When" }, loaded.DataFields.Cast<DataField>().Select(f => f.ID));
			var amount2 = (NumericDataField)loaded.DataFields["Amount"];
			Assert.Equal("N1", amount2.Format);
			Assert.Equal("Sum", amount2.DisplayName);
			Assert.Equal(SortDirection.Descending, amount2.SortDirection);
			// Only the type is compared, because loading produces a new aggregation object rather
			// than the one that was saved.
			Assert.Equal(NumericDataField.AggregationMethods.Sum.GetType(), amount2.AggregationMethod.GetType());
			var interval2 = (NumericDataField.FixedSizeIntervalGrouping)amount2.GroupMembership;
			Assert.Equal(10.0, interval2.Size);
			Assert.Equal(5.0, interval2.Origin);
			var list2 = (StringDataField.ListOfValuesGrouping)loaded.DataFields["Name"].GroupMembership;
			Assert.Equal("early", list2.List.Single().Title);
			Assert.Equal(new[] { "anna", "bob" }, list2.List.Single().Values);
			Assert.True(((DateTimeDataField.MonthGroupMembership)loaded.DataFields["When"].GroupMembership).MergeYears);

			var transformer2 = (AnalysisDataTransformer)loaded.DataAnalysisTransformer;
			Assert.Equal(new[] { "Name" }, transformer2.Grouping.Cast<DataField>().Select(f => f.ID));
			Assert.Equal(2, transformer2.Top);
			var and = (And)((TreeFilteringCondition)transformer2.ItemsFilter).Tree;
			Assert.Equal(10.0, ((NumericLeaf)((NumericGreaterThan)and.LeftHandOperand).RightHandOperand).GetTypedValue(null));
			var since = (VariableDateTimeLeaf)((DateTimeGreaterThanEqual)and.RightHandOperand).RightHandOperand;
			// The loaded variable leaf is still evaluated against today, so it gives the same
			// first of the month as StartOfMonth.
			Assert.Equal(StartOfMonth, since.GetTypedValue(null));
			Assert.Equal(rows, Rows(loaded));
		}

		/// <summary>
		/// Summed amounts are eve 42, carl 35, bob 20, anna 15 and dora 5; by name in descending
		/// order the rows run eve, dora, carl, bob, anna.
		/// </summary>
		[Fact]
		public void GroupsComeBackInTheSavedSortOrder()
		{
			// Sorted by the summed amount, then by the grouping key, both descending.
			var expected = new[] { new[] { "eve:1", "carl:1", "bob:1", "anna:1", "dora:1" }, new[] { "eve:1", "dora:1", "carl:1", "bob:1", "anna:1" } };
			string[] sortBy = { "Amount", "Name" };
			for (int i = 0; i < sortBy.Length; i++)
			{
				var consumer = new Consumer { DataSource = Table() };
				consumer.FillFromSchema();
				((NumericDataField)consumer.DataFields["Amount"]).AggregationMethod = NumericDataField.AggregationMethods.Sum;
				consumer.DataFields[sortBy[i]].SortDirection = SortDirection.Descending;
				var transformer = new AnalysisDataTransformer();
				transformer.Grouping.Add(consumer.DataFields["Name"]);
				transformer.Sorting.Add(consumer.DataFields[sortBy[i]]);
				consumer.Transformers.Add(transformer);
				Assert.Equal(expected[i], Rows(consumer));

				var loaded = new Consumer { DataSource = Table() };
				Load(loaded, Save(consumer));
				// The loaded sort entry must be the same instance as the loaded field, not a copy
				// of it.
				Assert.Same(loaded.DataFields[sortBy[i]], ((AnalysisDataTransformer)loaded.DataAnalysisTransformer).Sorting[0]);
				Assert.Equal(expected[i], Rows(loaded));
			}
		}

		[Fact]
		public void DefaultSettingsAreNotWrittenAndMissingOnesLoadAtTheirDefault()
		{
			var consumer = new Consumer { DataSource = Table() };
			consumer.FillFromSchema();
			consumer.Transformers.Add(new AnalysisDataTransformer());
			string saved = Save(consumer);
			// Each of these elements is absent when the setting it stands for is at its default.
			foreach (string setting in new[] { "<Format", "<DisplayName", "<SortDirection", "<GroupMembership", "<Grouping", "<ItemsFilter", "<Paging" })
				Assert.DoesNotContain(setting, saved);

			// Settings changed after the document was written load back at their default.
			var amount = consumer.DataFields["Amount"];
			amount.Format = "N1";
			amount.SortDirection = SortDirection.Descending;
			amount.GroupMembership = NumericDataField.GroupMemberships.EqualValue;
			var transformer = (AnalysisDataTransformer)consumer.DataAnalysisTransformer;
			transformer.Grouping.Add(amount);
			transformer.Top = 1;
			// The document is loaded onto the consumer that was just changed, so every change made
			// after saving must be reset.
			Load(consumer, saved);
			amount = consumer.DataFields["Amount"];
			Assert.Equal(amount.DefaultFormat, amount.Format);
			// F2 is the numeric field's default format, and a fixed-size interval its default
			// grouping.
			Assert.Equal("F2", amount.Format);
			Assert.Equal(SortDirection.Ascending, amount.SortDirection);
			Assert.IsType<NumericDataField.FixedSizeIntervalGrouping>(amount.GroupMembership);
			transformer = (AnalysisDataTransformer)consumer.DataAnalysisTransformer;
			Assert.Empty(transformer.Grouping);
			Assert.Equal(new AnalysisDataTransformer().Top, transformer.Top);
			// With no grouping left, the five table rows come back as plain rows.
			Assert.Equal(5, Rows(consumer).Length);

			// A grouping without PrecisionDigits and Epsilon loads them at their defaults: 0.3 is in [0.3, 0.4).
			var interval = NumericDataField.GroupMemberships.FixedSizeInterval;
			interval.Size = 0.1;
			var loadedInterval = new NumericDataField.FixedSizeIntervalGrouping();
			// The regular expression removes both elements together with their contents before the
			// XML is loaded.
			Load(loadedInterval, System.Text.RegularExpressions.Regex.Replace(Save(interval), "<(PrecisionDigits|Epsilon)>[^<]*</\\1>", ""));
			amount.GroupMembership = loadedInterval;
			// In double arithmetic 0.3 / 0.1 is just under 3, so 0.3 sits on a boundary that the
			// loaded defaults must still place in its own group.
			Assert.True(amount.GroupMembership.CreateGroupFromValue(0.3, SortDirection.Ascending, consumer.DataFields).Belongs(0.3));
		}
	}
}
