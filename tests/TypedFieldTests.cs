/*
 * Tests the typed data fields against a five-row table read through a consumer with no transformer
 * at first. Groups checks each grouping's titles and that every group accepts exactly the values
 * sharing its title. TreeAgrees checks that the grouping's expression tree, evaluated row by row,
 * splits the rows the same way. FilterAgrees checks a group's filter condition against that
 * group's Belongs. ByRegion swaps in a transformer grouping by Region and reads each group's
 * aggregate, so the tests call it after the grouping checks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	/// <summary>
	/// The typed fields: their groupings put values into groups with titles, agree with the
	/// expressions they give a provider, and their aggregation methods aggregate a group.
	/// </summary>
	public class TypedFieldTests
	{
		/// <summary>
		/// Its overrides are empty or null: the tests drive it only through DataSource,
		/// FillFromSchema, ReadData and GetDataItems.
		/// </summary>
		class Consumer : DataConsumer
		{
			protected override void OnReadData() { }
			protected override Control BindingControl { get { return null; } }
			protected override string DataMember { get { return null; } }
			protected override void OnDataChanged(object sender, System.ComponentModel.ListChangedEventArgs e) { }
		}

		/// <summary>
		/// Only the top-left pixel gets the given color, so the image test can tell two pictures
		/// apart by GetPixel(0, 0) after the PNG bytes have been aggregated and decoded.
		/// </summary>
		static byte[] Png(Color color)
		{
			using (var bitmap = new Bitmap(2, 2))
			using (var stream = new MemoryStream())
			{
				bitmap.SetPixel(0, 0, color);
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		// Row 4 is all nulls. 5 Mar 2024 is a Tuesday in week 2 of its month (weeks start on
		// Sunday in the invariant culture), 20 Mar 2024 a Wednesday in week 4, 4 Mar 2025 a
		// Tuesday in week 2 and 7 Apr 2024 a Sunday in week 2.
		static DataTable Sales()
		{
			var t = new DataTable("Sales");
			t.Columns.Add("Region", typeof(string));
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Amount", typeof(double));
			t.Columns.Add("Date", typeof(DateTime));
			t.Columns.Add("Duration", typeof(TimeSpan));
			t.Columns.Add("Paid", typeof(bool));
			// A byte[] column becomes an ImageDataField, as the cast in the image test expects.
			t.Columns.Add("Picture", typeof(byte[]));
			t.Rows.Add("N", "apple", 5.0, new DateTime(2024, 3, 5, 9, 0, 0), TimeSpan.FromMinutes(30), true, Png(Color.Red));
			t.Rows.Add("N", "Melon", 12.5, new DateTime(2024, 3, 20), TimeSpan.FromHours(2), false, null);
			t.Rows.Add("S", "kiwi", 27.0, new DateTime(2025, 3, 4), new TimeSpan(1, 2, 3, 4, 500), true, Png(Color.Blue));
			t.Rows.Add("S", null, null, null, null, null, null);
			t.Rows.Add("N", "zucchini", 40.0, new DateTime(2024, 4, 7), TimeSpan.FromMinutes(45), true, null);
			return t;
		}

		readonly Consumer consumer;
		readonly object[] rows;

		public TypedFieldTests()
		{
			// The expected titles rely on the invariant culture: a point as decimal separator,
			// month before day in short dates, and weeks starting on Sunday.
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			consumer = new Consumer();
			consumer.DataSource = Sales();
			consumer.FillFromSchema();
			// The rows are captured once, before any transformer is added, so they are the table's
			// five leaf rows in order; ByRegion adds a transformer later but leaves this array as
			// it is.
			rows = consumer.GetDataItems().Cast<object>().ToArray();
		}

		DataField Field(string id)
		{
			// First throws if no field has this ID.
			return consumer.DataFields.Cast<DataField>().First(f => f.ID == id);
		}

		// The group title of each row's value. Each group must take exactly the values that get
		// its title.
		string[] Groups(DataField field)
		{
			// The all-null row gives DBNull here, which TreeAgrees and FilterAgrees test for.
			object[] values = rows.Select(field.GetValue).ToArray();
			DataField.GroupDefinition[] groups = values.Select(v => field.GroupMembership.CreateGroupFromValue(v, SortDirection.Ascending, consumer.DataFields)).ToArray();
			string[] titles = groups.Select(g => g.Title).ToArray();
			// The condition parses as (titles[i] == titles[j]) == Belongs. With the interval
			// grouping, "apple" and "kiwi" both get "A to L", so the group built from "apple" must
			// accept "kiwi" and reject "Melon"; five rows give 25 checks.
			for (int i = 0; i < values.Length; i++)
				for (int j = 0; j < values.Length; j++)
					Assert.True(titles[i] == titles[j] == groups[i].Belongs(values[j]), string.Format("group '{0}' and value {1}", titles[i], values[j]));
			return titles;
		}

		// The grouping's expression, evaluated row by row, puts the rows (the null row left out
		// where the evaluation turns a null key into 0) into the same groups as the in-memory path.
		void TreeAgrees(DataField field, bool withNull = true)
		{
			bool supported;
			// The cast throws if the grouping gives anything but a tree expression, and supported
			// must be true for the check to count.
			IOperand tree = ((TreeGroupingExpression)field.GroupMembership.GetGroupExpression(consumer.DataFields, SortDirection.Ascending, out supported)).Tree;
			Assert.True(supported);
			// Passing false drops the rows whose value is DBNull; the numeric, date-interval and
			// time-span interval tests pass it.
			object[] some = rows.Where(r => withNull || !(field.GetValue(r) is DBNull)).ToArray();
			// Keys are compared with object.Equals, so two boxed keys match only when their types
			// and values both do.
			object[] keys = some.Select(r => (object)tree.GetValue(r)).ToArray();
			for (int i = 0; i < some.Length; i++)
			{
				DataField.GroupDefinition group = field.GroupMembership.CreateGroupFromValue(field.GetValue(some[i]), SortDirection.Ascending, consumer.DataFields);
				for (int j = 0; j < some.Length; j++)
					Assert.True(Equals(keys[i], keys[j]) == group.Belongs(field.GetValue(some[j])), string.Format("group '{0}' and key {1}", group.Title, keys[j]));
			}
		}

		// The filter that a group's grouping gives for a value (as a caller filters by a group)
		// passes exactly the rows of the value's group.
		void FilterAgrees(DataField field)
		{
			var ex = (IDataFieldEx)field;
			foreach (object value in rows.Select(field.GetValue).Where(v => !(v is DBNull)))
			{
				// The first operand reads the field from a row and the second is the value as a
				// constant; the filter gives a bool per row.
				var filter = ((IGroupMembershipEx)field.GroupMembership).CreateFilterCondition(ex.CreateLeafOperand(), ex.CreateLeafOperand(value));
				DataField.GroupDefinition group = field.GroupMembership.CreateGroupFromValue(value, SortDirection.Ascending, consumer.DataFields);
				// Every row, the null row included, is checked, so each filter must also reject
				// the null row, which no non-null group accepts.
				foreach (object row in rows)
					Assert.True(group.Belongs(field.GetValue(row)) == (bool)filter.GetValue(row), string.Format("group '{0}' and value {1}", group.Title, field.GetValue(row)));
			}
		}

		// The field's aggregate of each region's rows, as a transformer grouping by region gives it.
		Dictionary<string, object> ByRegion(DataField field)
		{
			DataField region = Field("Region");
			var transformer = new AnalysisDataTransformer();
			transformer.Grouping.Add(region);
			// Clearing first keeps repeated calls within one test from stacking transformers.
			consumer.Transformers.Clear();
			consumer.Transformers.Add(transformer);
			consumer.ReadData();
			// Keys are the group's region, so each region gives one entry; GetValue on a group
			// gives the field's aggregate over that group's rows.
			return consumer.GetDataItems().Cast<object>().ToDictionary(r => (string)region.GetValue(r), field.GetValue);
		}

		[Fact]
		public void StringFieldGroupsByIntervalAndListOfValues()
		{
			var name = (StringDataField)Field("Name");
			// By default each distinct value is a group titled by itself, and the null row is
			// titled "Null values".
			Assert.Equal(new[] { "apple", "Melon", "kiwi", "Null values", "zucchini" }, Groups(name));

			var intervals = StringDataField.GroupMemberships.Interval;
			intervals.IgnoreCase = true;
			intervals.Intervals.Add(new StringDataField.IntervalDefinition { From = "a", To = "m", Title = "A to L" });
			// "Melon" is at or after "m" with case ignored, so it falls in the second interval,
			// titled from its bounds; "zucchini" is past "y", falls in neither and keeps a group
			// titled by its own value.
			intervals.Intervals.Add(new StringDataField.IntervalDefinition { From = "m", To = "y", Title = "{From} to {To}" });
			name.GroupMembership = intervals;
			Assert.Equal(new[] { "A to L", "m to y", "A to L", "Null values", "zucchini" }, Groups(name));
			TreeAgrees(name);
			// A group's filter passes its values only: "kiwi" is in the upper interval when case
			// is ignored, else in the lower one.
			intervals.Intervals[0].To = intervals.Intervals[1].From = "Kiwi";
			FilterAgrees(name);
			intervals.IgnoreCase = false;
			FilterAgrees(name);

			var list = StringDataField.GroupMemberships.ListOfValues;
			list.IgnoreCase = true;
			// With IgnoreCase, "APPLE" takes "apple", and " kiwi" takes "kiwi" as well, as the
			// expected titles show.
			list.List.Add(new StringDataField.ListOfValuesItem("Fruit", "APPLE", " kiwi"));
			list.List.Add(new StringDataField.ListOfValuesItem("Melons", "melon"));
			// An item with no values yet takes no value.
			list.List.Add(new StringDataField.ListOfValuesItem { Title = "None" });
			name.GroupMembership = list;
			Assert.Equal(new[] { "Fruit", "Melons", "Fruit", "Null values", "zucchini" }, Groups(name));
			TreeAgrees(name);

			name.AggregationMethod = StringDataField.AggregationMethods.Max;
			Dictionary<string, object> max = ByRegion(name);
			// N holds apple, Melon and zucchini, and the maximum is "zucchini".
			Assert.Equal("zucchini", max["N"]);
			// S holds kiwi and the null row, so the null is passed over and "kiwi" is the maximum.
			Assert.Equal("kiwi", max["S"]);
		}

		[Fact]
		public void NumericFieldGroupsIntoIntervalsAndAggregates()
		{
			var amount = (NumericDataField)Field("Amount");
			var fixedSize = NumericDataField.GroupMemberships.FixedSizeInterval;
			fixedSize.Size = 10;
			fixedSize.Title = "{From} - {To}";
			amount.GroupMembership = fixedSize;
			// With size 10 and the default origin, the titles show the origin at 0: 5 falls in
			// 0-10, 12.5 in 10-20, 27 in 20-30 and 40 in 40-50, each bound with two decimals.
			Assert.Equal(new[] { "0.00 - 10.00", "10.00 - 20.00", "20.00 - 30.00", "Null values", "40.00 - 50.00" }, Groups(amount));
			TreeAgrees(amount, false);

			amount.AggregationMethod = NumericDataField.AggregationMethods.Sum;
			// 5 + 12.5 + 40 = 57.5 for N.
			Assert.Equal(57.5, ByRegion(amount)["N"]);
		}

		[Fact]
		public void NumericAverageAndCountOverAGroup()
		{
			var amount = (NumericDataField)Field("Amount");
			var count = new CountDataField();
			// Adding the count field to DataFields lets ByRegion read it like any other field.
			consumer.DataFields.Add(count);
			amount.AggregationMethod = NumericDataField.AggregationMethods.Average;
			Dictionary<string, object> average = ByRegion(amount);
			// N averages 57.5 over three rows, about 19.1667, compared to six decimal places.
			Assert.Equal(57.5 / 3, (double)average["N"], 6);
			Dictionary<string, object> rowCount = ByRegion(count);
			Assert.Equal(3, Convert.ToInt32(rowCount["N"]));
			// S counts two rows although one of them is all nulls, so the count field counts rows,
			// not non-null values.
			Assert.Equal(2, Convert.ToInt32(rowCount["S"]));
		}

		[Fact]
		public void DateTimeFieldGroupsByCalendarParts()
		{
			var date = (DateTimeDataField)Field("Date");
			var month = DateTimeDataField.GroupMemberships.Month;
			date.GroupMembership = month;
			Assert.Equal(new[] { "2024 March", "2024 March", "2025 March", "Null values", "2024 April" }, Groups(date));
			TreeAgrees(date);
			// Dropping the year puts the March rows of both years in one group.
			month.MergeYears = true;
			Assert.Equal(new[] { "March", "March", "March", "Null values", "April" }, Groups(date));
			TreeAgrees(date);

			var week = DateTimeDataField.GroupMemberships.Week;
			date.GroupMembership = week;
			Assert.Equal(new[] { "In week 2, 2024 March", "In week 4, 2024 March", "In week 2, 2025 March", "No week", "In week 2, 2024 April" }, Groups(date));
			TreeAgrees(date);
			// Week 3 of March 2024 and week 1 of January 2025 are different groups.
			Assert.False(date.GroupMembership.CreateGroupFromValue(new DateTime(2024, 3, 12), SortDirection.Ascending, consumer.DataFields).Belongs(new DateTime(2025, 1, 1)));
			week.MergeMonths = true;
			week.Title = "{FullName}";
			// With months merged the title names the week by ordinal but still shows the year, so
			// the two Second-week rows of the same year share a group.
			Assert.Equal(new[] { "In the Second week, 2024", "In the Fourth week, 2024", "In the Second week, 2025", "No week", "In the Second week, 2024" }, Groups(date));
			TreeAgrees(date);
			week.MergeYears = true;
			week.Title = "{Name}";
			// With years also merged, the three week-2 rows form one group.
			Assert.Equal(new[] { "In week 2", "In week 4", "In week 2", "No week", "In week 2" }, Groups(date));
			TreeAgrees(date);

			date.GroupMembership = DateTimeDataField.GroupMemberships.Year;
			Assert.Equal(new[] { "2024", "2024", "2025", "Null values", "2024" }, Groups(date));
			TreeAgrees(date);

			date.GroupMembership = DateTimeDataField.GroupMemberships.DayOfWeek;
			Assert.Equal(new[] { "Tuesday", "Wednesday", "Tuesday", "Null values", "Sunday" }, Groups(date));

			var days = DateTimeDataField.GroupMemberships.FixedSizeInterval;
			days.Origin = new DateTime(2024, 3, 1);
			days.Size = TimeSpan.FromDays(7);
			days.Title = "{From}";
			date.GroupMembership = days;
			// Intervals are seven days from the origin and titled by their start: the second row
			// lies 19 days after the origin, so it falls in the interval starting 14 days after
			// it, shown as the 15th.
			Assert.Equal(new[] { "03/01/2024", "03/15/2024", "02/28/2025", "Null values", "04/05/2024" }, Groups(date));
			TreeAgrees(date, false);

			date.AggregationMethod = DateTimeDataField.AggregationMethods.Max;
			// S holds one date and the null row, so the maximum is that date.
			Assert.Equal(new DateTime(2025, 3, 4), ByRegion(date)["S"]);
		}

		[Fact]
		public void DateTimeContentTypeDecidesTheGroupings()
		{
			// A time of day is grouped by its time by default, whatever the day.
			var date = (DateTimeDataField)Field("Date");
			date.ContentType = DateTimeDataField.DateTimeContent.Time;
			// Rows given with no time of day group at midnight.
			Assert.Equal(new[] { "09:00:00", "00:00:00", "00:00:00", "Null values", "00:00:00" }, Groups(date));

			// A new content keeps a grouping it offers, and replaces one it does not with a working one.
			date.GroupMembership = DateTimeDataField.GroupMemberships.Month;
			date.ContentType = DateTimeDataField.DateTimeContent.DateTime;
			// DateTime content offers the month grouping, so it is kept.
			Assert.Equal(new[] { "2024 March", "2024 March", "2025 March", "Null values", "2024 April" }, Groups(date));
			date.ContentType = DateTimeDataField.DateTimeContent.Time;
			// Time content does not offer months, so the field falls back to grouping by time of
			// day.
			Assert.Equal(new[] { "09:00:00", "00:00:00", "00:00:00", "Null values", "00:00:00" }, Groups(date));
		}

		[Fact]
		public void SByteColumnIsReadAndAggregatedAsANumber()
		{
			var t = new DataTable("Levels");
			t.Columns.Add("Region", typeof(string));
			t.Columns.Add("Level", typeof(sbyte));
			t.Rows.Add("N", (sbyte)-3);
			t.Rows.Add("N", (sbyte)7);
			t.Rows.Add("S", (sbyte)5);
			var levels = new Consumer { DataSource = t };
			levels.FillFromSchema();
			var level = (NumericDataField)levels.DataFields["Level"];
			level.AggregationMethod = NumericDataField.AggregationMethods.Sum;
			var transformer = new AnalysisDataTransformer();
			transformer.Grouping.Add(levels.DataFields["Region"]);
			levels.Transformers.Add(transformer);
			// The sum stays an sbyte: N gives -3 + 7 = 4 and S gives 5, in region order.
			Assert.Equal(new object[] { (sbyte)4, (sbyte)5 }, levels.GetDataItems().Cast<object>().Select(level.GetValue).ToArray());
		}

		[Fact]
		public void TimeSpanFieldFormatsAndGroupsIntoIntervals()
		{
			var duration = (TimeSpanDataField)Field("Duration");
			duration.Precision = TimeSpanDataField.TimeSpanPrecision.Millisecond;
			// Millisecond precision shows days:hours:minutes:seconds.milliseconds.
			Assert.Equal("1:2:03:04.500", duration.FormatValue(new TimeSpan(1, 2, 3, 4, 500)));
			duration.Precision = TimeSpanDataField.TimeSpanPrecision.Minute;
			// Minus 125 minutes is 0 days, 2 hours and 5 minutes, with the sign in front.
			Assert.Equal("-0:2:05", duration.FormatValue(TimeSpan.FromMinutes(-125)));
			duration.Format = "h:mm 'h'";
			// A custom format counts whole hours across days: 1 day 2 hours is 26, and the seconds
			// are dropped.
			Assert.Equal("26:03 h", duration.FormatValue(new TimeSpan(1, 2, 3, 4)));

			var hours = TimeSpanDataField.GroupMemberships.FixedSizeInterval;
			hours.Size = TimeSpan.FromHours(1);
			hours.Title = "{From} - {To}";
			duration.GroupMembership = hours;
			// The bounds are written with the field's format; 30 and 45 minutes share the first
			// hour, and 1 day 2 hours falls in 26 to 27.
			Assert.Equal(new[] { "0:00 h - 1:00 h", "2:00 h - 3:00 h", "26:00 h - 27:00 h", "Null values", "0:00 h - 1:00 h" }, Groups(duration));
			TreeAgrees(duration, false);

			duration.AggregationMethod = TimeSpanDataField.AggregationMethods.Min;
			// N holds 30 minutes, 2 hours and 45 minutes, and the minimum is 30 minutes.
			Assert.Equal(TimeSpan.FromMinutes(30), ByRegion(duration)["N"]);
		}

		[Fact]
		public void BooleanFieldGroupsByValue()
		{
			var paid = (BooleanDataField)Field("Paid");
			Assert.Equal(new[] { "True", "False", "True", "Null values", "True" }, Groups(paid));
			paid.GroupMembership = BooleanDataField.GroupMemberships.Constant;
			// The constant grouping puts all five rows, the null row included, in one group.
			Assert.Equal(Enumerable.Repeat("All Values", 5), Groups(paid));

			paid.AggregationMethod = BooleanDataField.AggregationMethods.Min;
			// N holds true, false and true, and the minimum is false.
			Assert.Equal(false, ByRegion(paid)["N"]);
		}

		[Fact]
		public void ImageFieldNeitherGroupsNorFiltersAndKeepsTheFirstPicture()
		{
			var picture = (ImageDataField)Field("Picture");
			Assert.Null(picture.GroupMembership);
			Assert.Throws<ArgumentException>(() => picture.GroupMembership = DateTimeDataField.GroupMemberships.Year);
			// An image field refuses a grouping or an aggregation method belonging to another
			// field type.
			Assert.Throws<ArgumentException>(() => picture.AggregationMethod = NumericDataField.AggregationMethods.Sum);
			Assert.False(picture.CanGroupBy && picture.CanFilterBy && picture.CanSortBy && picture.CanPivotBy);

			// S holds the blue picture and the all-null row after it, so the kept picture decodes
			// with a blue first pixel.
			var image = (Image)ByRegion(picture)["S"];
			Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)image).GetPixel(0, 0).ToArgb());
		}
	}
}
