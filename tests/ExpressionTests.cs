/*
 * Tests expression trees built from data-field leaves, constant leaves and operations, and
 * evaluates them on the rows of a five-row DataTable read through a minimal consumer. Pass wraps a
 * tree in a TreeFilteringCondition and evaluates it on every row in order, returning one bool per
 * row. Build creates an operation from its ID and input type and fills its two slots. The tests
 * compare trees built directly and by ID, and they cover child-slot editing, field discovery,
 * formatting with a visitor, XML round trips and sorting by an expression. They also cover date
 * operations that depend on calendar units, the culture's week rule and the current time.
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
using SysaVo.WinForms.Data.Expressions.Internal;
using SysaVo.WinForms.Internal;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	/// <summary>
	/// Expression trees over the fields of a DataTable, evaluated on its rows.
	/// </summary>
	public class ExpressionTests
	{
		/// <summary>
		/// Does nothing on read or change and only supplies the data items and fields.
		/// </summary>
		class Consumer : DataConsumer
		{
			protected override void OnReadData() { }
			protected override Control BindingControl { get { return null; } }
			protected override string DataMember { get { return null; } }
			protected override void OnDataChanged(object sender, ListChangedEventArgs e) { }
		}

		readonly Consumer consumer = new Consumer();
		readonly object[] rows;
		/// <summary>
		/// Row dates are taken from the current month, so the relative-date filter matches the same
		/// rows whenever the tests run.
		/// </summary>
		static readonly DateTime StartOfMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);

		public ExpressionTests()
		{
			var t = new DataTable("Sales");
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Amount", typeof(double));
			t.Columns.Add("When", typeof(DateTime));
			// Row 0 is the day before the month start, row 1 is exactly at it, row 2 is five hours
			// later, row 3 holds nulls and row 4 is forty days earlier.
			t.Rows.Add("Anna", 5.0, StartOfMonth.AddDays(-1));
			t.Rows.Add("Alex", 20.0, StartOfMonth);
			t.Rows.Add("bob", 30.0, StartOfMonth.AddHours(5));
			t.Rows.Add("Al", DBNull.Value, DBNull.Value);
			t.Rows.Add("ada", 12.0, StartOfMonth.AddDays(-40));
			consumer.DataSource = t;
			consumer.FillFromSchema();
			rows = consumer.GetDataItems().Cast<object>().ToArray();
		}

		/// <summary>
		/// Each property looks its field up again and makes it a leaf of the matching type, so the
		/// trees refer to the consumer's own fields.
		/// </summary>
		NumericLeaf Amount { get { return (NumericDataField)consumer.DataFields["Amount"]; } }
		StringLeaf Name { get { return (StringDataField)consumer.DataFields["Name"]; } }
		DateTimeLeaf When { get { return (DateTimeDataField)consumer.DataFields["When"]; } }

		bool[] Pass(IOperand<bool> tree)
		{
			IFilteringCondition filter = new TreeFilteringCondition { Tree = tree };
			return rows.Select(r => filter.Evaluate(r, consumer.DataFields)).ToArray();
		}

		static IOperand<bool> Build(string id, Type inputType, IOperand left, IOperand right)
		{
			// The ID and input type choose the class; for example, "greaterThan" with double gives
			// NumericGreaterThan. AddChild then fills the left slot before the right.
			IOperand operation = OperationBuilder.BuildOperation(id, inputType);
			operation.AddChild(left);
			operation.AddChild(right);
			return (IOperand<bool>)operation;
		}

		[Fact]
		public void FilterTreeOverFieldsPicksTheRowsOfADataTable()
		{
			// Amount > 10 and Name starts with "A" (case ignored); a null amount reads as 0.
			var tree = new And(new NumericGreaterThan(Amount, (NumericLeaf)10.0), new StringStartsWith(Name, (StringLeaf)"A"));
			// Row 0 fails on 5, row 2 fails on the prefix of "bob", and row 3's null reads as 0.
			// "ada" passes because case is ignored.
			Assert.Equal(new[] { false, true, false, false, true }, Pass(tree));

			// The same tree built by operation IDs.
			var byId = Build("and", typeof(bool),
				Build("greaterThan", typeof(double), Amount, (NumericLeaf)10.0),
				Build("startsWith", typeof(string), Name, (StringLeaf)"A"));
			Assert.IsType<And>(byId);
			Assert.Equal(Pass(tree), Pass(byId));

			// Not inverts every row, including row 3 with its nulls.
			Assert.Equal(new[] { true, false, true, true, false }, Pass(new Not(tree)));

			// When >= the start of this month, a date relative to today.
			var startOfMonth = new VariableDateTime
			{
				DateType = VariableDateTimeLeaf.VariableDateType.Today,
				Offset = new DateTimeSpan { Days = DateTime.Today.Day - 1 },
				OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past
			};
			// Going back Day - 1 days from today lands on the first of the month, so only rows 1
			// and 2 match, and the null date in row 3 fails.
			Assert.Equal(new[] { false, true, true, false, false }, Pass(new DateTimeGreaterThanEqual(When, startOfMonth.GetLeaf())));

			// A constant leaf works on either side, as well as a field leaf.
			Assert.Equal(new[] { false, true, true, false, true }, Pass(new NumericLessThan((NumericLeaf)10.0, Amount)));
			Assert.Equal(Pass(tree), Pass(new And((BooleanLeaf)true, tree)));
		}

		[Fact]
		public void OrAndBooleanComparisonsAreBuiltByTheirIds()
		{
			var isAlex = new StringEqual(Name, (StringLeaf)"alex");
			var big = new NumericGreaterThanEqual(Amount, (NumericLeaf)30.0);
			// isAlex is true only for row 1 and big only for row 2. "equal" compares the two
			// bools, so it is true where both are false.
			Assert.Equal(new[] { false, true, true, false, false }, Pass(Build("or", typeof(bool), isAlex, big)));
			Assert.Equal(new[] { true, false, false, true, true }, Pass(Build("equal", typeof(bool), isAlex, big)));
			Assert.Equal(new[] { false, true, true, false, false }, Pass(Build("notEqual", typeof(bool), isAlex, big)));

			// An unknown ID throws exactly Exception, and its message names that ID.
			var error = Assert.Throws<Exception>(() => OperationBuilder.BuildOperation("xor", typeof(bool)));
			Assert.Contains("xor", error.Message);
		}

		[Fact]
		public void TreeWithConstantLeavesReportsOnlyItsFields()
		{
			var tree = new And(new NumericGreaterThan(Amount, (NumericLeaf)10.0), new Not(new StringEqual((StringLeaf)"x", Name)));
			// Fields come back in left-to-right order, constants are skipped, and a constant leaf
			// on its own has none.
			Assert.Equal(new DataField[] { consumer.DataFields["Amount"], consumer.DataFields["Name"] }, tree.GetDataFields());
			Assert.True(tree.ContainsDataField(consumer.DataFields["Name"]));
			Assert.False(tree.ContainsDataField(consumer.DataFields["When"]));
			Assert.Empty(((IOperand)(NumericLeaf)1.0).GetDataFields());
		}

		[Fact]
		public void EditingABinaryOperationKeepsItsSlotsAndParents()
		{
			var operation = (NumericGreaterThan)OperationBuilder.BuildOperation("greaterThan", typeof(double));
			NumericLeaf a = 1.0, b = 2.0, c = 3.0;
			operation.AddChild(a);
			operation.AddChild(b);
			// Both slots are already full, so the third child is ignored and keeps no parent.
			operation.AddChild(c);
			Assert.Equal(new IOperand[] { a, b }, operation.Children);
			Assert.Same(operation, a.Parent);
			Assert.Null(c.Parent);

			// c takes b's slot and gets the operation as its parent.
			operation.ReplaceChild(b, c);
			Assert.Same(c, operation.RightHandOperand);
			Assert.Same(operation, c.Parent);
			// Removing a child leaves a null slot, and the next AddChild fills that first empty
			// slot, which is the left one here.
			operation.RemoveChild(a);
			Assert.Equal(new IOperand[] { null, c }, operation.Children);
			operation.AddChild(b);
			Assert.Same(b, operation.LeftHandOperand);

			IBinaryOperation untyped = operation;
			Assert.Equal(typeof(double), untyped.InputType);
			Assert.Equal(typeof(bool), untyped.OutputType);
			untyped.LeftHandOperand = c;
			Assert.Same(c, operation.LeftHandOperand);
			// The untyped setters cast their operand, so a string leaf in a double slot, or a
			// numeric leaf given to And, throws InvalidCastException.
			Assert.Throws<InvalidCastException>(() => untyped.RightHandOperand = (StringLeaf)"a");
			Assert.Throws<InvalidCastException>(() => new And().AddChild(a));
		}

		/// <summary>
		/// Formats an operation as its ID followed by its children in parentheses, and a leaf as
		/// its field's ID or as its constant in the invariant culture.
		/// </summary>
		class Writer : IFormatter<string>
		{
			public string Format(string value) { return value; }
			public string Format(double? value) { return Convert.ToString(value, CultureInfo.InvariantCulture); }
			public string Format(bool? value) { return value.ToString(); }
			public string Format(DateTime? value) { return value.ToString(); }
			public string Format(TimeSpan? value) { return value.ToString(); }
			public string Format(IOperand operand) { return "?"; }
			public string Format(OperationBase operation)
			{
				// Each child is formatted by recursing with this same visitor, in the order of
				// Children.
				return ((IOperand)operation).ID + "(" + string.Join(",", operation.Children.Select(c => c.Format(this))) + ")";
			}
			public string Format(ILeafOperand leaf)
			{
				return leaf.DataField != null ? leaf.DataField.ID : Convert.ToString(leaf.Value, CultureInfo.InvariantCulture);
			}
			public string Format<T>(Condition<T> condition) where T : IComparable { return "if"; }
		}

		[Fact]
		public void FormatterWalksTheTreeLeftHandFirst()
		{
			var tree = new And(new NumericGreaterThan(Amount, (NumericLeaf)10.5), new Not(new StringStartsWith(Name, (StringLeaf)"A")));
			Assert.Equal("and(greaterThan(Amount,10.5),not(startsWith(Name,A)))", tree.Format(new Writer()));
		}

		[Fact]
		public void SavedFilterTreeLoadsBackAndFiltersTheSame()
		{
			var saved = new TreeFilteringCondition
			{
				Tree = new Or(new And(new NumericGreaterThan(Amount, (NumericLeaf)10.0), new StringStartsWith(Name, (StringLeaf)"A")),
					new Not(new DateTimeLessThan(When, (DateTimeLeaf)StartOfMonth.AddHours(1))))
			};
			var text = new StringWriter();
			using (var xml = XmlWriter.Create(text))
				new XmlPersistWriter(xml).WriteObject("Filter", saved, null);
			var document = new XmlDocument();
			document.LoadXml(text.ToString());
			bool read;
			// read must come back true, and the loaded tree must filter exactly like the saved
			// one.
			var loaded = (TreeFilteringCondition)new XmlPersistReader(document).ReadObject("Filter", null, null, out read);

			Assert.True(read);
			// Row 1 and row 4 pass the And branch. Row 2 passes the Not branch because its time is
			// not earlier than one hour after the month start.
			Assert.Equal(new[] { false, true, true, false, true }, Pass(saved.Tree));
			Assert.Equal(Pass(saved.Tree), Pass(loaded.Tree));
			var and = (And)((Or)loaded.Tree).LeftHandOperand;
			// Loading rebuilds the parent links at every level.
			Assert.Same(loaded.Tree, and.Parent);
			Assert.Same(and, and.RightHandOperand.Parent);
		}

		/// <summary>
		/// A null row suffices because these trees hold only constant leaves.
		/// </summary>
		static bool Evaluate(IOperand<bool> operation) { return operation.GetTypedValue(null); }

		[Fact]
		public void FieldSortedByItsExpressionPutsEmptyValuesFirst()
		{
			DataField amount = consumer.DataFields["Amount"];
			amount.SortingExpression = new TreeDataFieldSortingExpression { Tree = Amount };
			var transformer = new AnalysisDataTransformer();
			transformer.Sorting.Add(amount);
			consumer.Transformers.Add(transformer);
			// ReadData applies the transformer's sort using the field's sorting expression.
			consumer.ReadData();
			// Al's null amount comes first, then the amounts 5, 12, 20 and 30.
			Assert.Equal(new[] { "Al", "Anna", "ada", "Alex", "bob" }, consumer.GetDataItems().Cast<object>().Select(r => consumer.DataFields["Name"].GetValue(r)).ToArray());
		}

		[Fact]
		public void SameQuarterAndSameDayAndDayBeforeCountCalendarUnitsAsSqlDoes()
		{
			// Builds a time in a fixed year from a month, a day and an hour.
			Func<int, int, int, DateTimeLeaf> at = (m, d, h) => (DateTimeLeaf)new DateTime(2024, m, d, h, 0, 0);
			// Months 1 and 3 share the first quarter, while months 3 and 4 do not, and the same
			// month in different years does not count as the same quarter.
			Assert.True(Evaluate(new DateTimeSameQuarter(at(1, 5, 10), at(3, 20, 16))));
			Assert.False(Evaluate(new DateTimeSameQuarter(at(3, 31, 10), at(4, 1, 10))));
			Assert.False(Evaluate(new DateTimeSameQuarter(at(2, 1, 10), (DateTimeLeaf)new DateTime(2025, 2, 1, 10, 0, 0))));

			// Monday 1 July 2024 at 23:00 against Tuesday 01:00 and Wednesday 01:00.
			Assert.True(Evaluate(new DateTimeSameDayAndDayBefore(at(7, 1, 23), at(7, 2, 1))));
			Assert.True(Evaluate(new DateTimeSameDayAndDayBefore(at(7, 1, 1), at(7, 2, 23))));
			Assert.False(Evaluate(new DateTimeSameDayAndDayBefore(at(7, 1, 23), at(7, 3, 1))));
			// Order matters: with the later time on the left, the pair does not match.
			Assert.False(Evaluate(new DateTimeSameDayAndDayBefore(at(7, 2, 1), at(7, 1, 23))));
		}

		[Fact]
		public void WeeksAtTheYearEndFollowTheCulturesWeekRule()
		{
			// Weeks start on Monday and the first week of a year is the first with four days, so
			// Friday 1 January 2021 lies in week 53 and Monday 4 January starts week 1.
			var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
			culture.DateTimeFormat.CalendarWeekRule = CalendarWeekRule.FirstFourDayWeek;
			culture.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
			CultureInfo before = CultureInfo.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			try
			{
				Func<int, int, int, DateTimeLeaf> at = (y, m, d) => (DateTimeLeaf)new DateTime(y, m, d);
				// With Monday as the first day, the Sunday before the first Monday is still in
				// week 1 of the month, and that Monday opens week 2.
				Assert.Equal(1.0, new DateTimeWeekOfMonth(at(2021, 1, 3)).GetTypedValue(null));
				Assert.Equal(2.0, new DateTimeWeekOfMonth(at(2021, 1, 4)).GetTypedValue(null));
				var dates = new DateTimeDataField { GroupMembership = DateTimeDataField.GroupMemberships.Week };
				Assert.StartsWith("In week 2,", dates.GroupMembership.CreateGroupFromValue(new DateTime(2021, 1, 4), SortDirection.Ascending, new DataFieldCollection()).Title);

				// These two dates are Thursday and Sunday of the same Monday-based week across the
				// year end, and the following Monday begins the next week.
				Assert.True(Evaluate(new DateTimeSameWeek(at(2020, 12, 31), at(2021, 1, 3))));
				Assert.False(Evaluate(new DateTimeSameWeek(at(2020, 12, 31), at(2021, 1, 4))));
			}
			finally
			{
				// Restores the thread's culture so later tests are not affected by the changed
				// week rule.
				System.Threading.Thread.CurrentThread.CurrentCulture = before;
			}
		}

		[Fact]
		public void RelativePresetsCountMinutesAndHoursFromNowAndDaysFromToday()
		{
			// The date argument only matters for the fixed preset, which is checked at the end of
			// this test.
			Func<PresetVariableDateTimes, int, DateTime> value = (p, x) => VariableDateTime.FromPresetValue(p, x, default(DateTime));
			// These ranges allow for a few seconds between the two reads of the clock.
			Assert.InRange((DateTime.Now.AddMinutes(-5) - value(PresetVariableDateTimes.VariableDateXMinutesAgo, 5)).TotalSeconds, -1, 5);
			Assert.InRange((value(PresetVariableDateTimes.VariableDateXHoursFromNow, 2) - DateTime.Now.AddHours(2)).TotalSeconds, -5, 1);
			// Days are counted from today at midnight, so the result can be compared exactly.
			Assert.Equal(DateTime.Today.AddDays(-3), value(PresetVariableDateTimes.VariableDateXDaysAgo, 3));

			var hoursAgo = VariableDateTime.FromPresetValue(PresetVariableDateTimes.VariableDateXHoursAgo, 4, default(DateTime));
			// The preset and its X value survive the round trip through FromPresetValue.
			Assert.Equal(PresetVariableDateTimes.VariableDateXHoursAgo, hoursAgo.ToPresetValue());
			Assert.Equal(4, hoursAgo.XValue);
			Assert.InRange((DateTime.Now.AddHours(-4) - hoursAgo.GetLeaf().GetTypedValue(null)).TotalSeconds, -1, 5);
			var fixedDate = new DateTime(2020, 5, 6);
			Assert.Equal(fixedDate, VariableDateTime.FromPresetValue(PresetVariableDateTimes.VariableDateFixed, 0, fixedDate).GetLeaf().GetTypedValue(null));
		}
	}
}
