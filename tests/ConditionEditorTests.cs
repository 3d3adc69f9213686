using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal.UI;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	/// <summary>
	/// The per-field filter editors, driven as a user drives them, and the per-field condition
	/// collection as a transformer's item filter.
	/// </summary>
	public class ConditionEditorTests
	{
		class Consumer : DataConsumer
		{
			protected override void OnReadData() { }
			protected override Control BindingControl { get { return null; } }
			protected override string DataMember { get { return null; } }
			protected override void OnDataChanged(object sender, System.ComponentModel.ListChangedEventArgs e) { }
		}

		// Row 1..6: amounts, names, dates, durations and flags chosen so each condition below
		// selects a distinct set of rows. Weeks of month are counted from Sunday (invariant
		// culture).
		static DataTable Sales()
		{
			var t = new DataTable("Sales");
			t.Columns.Add("Id", typeof(int));
			t.Columns.Add("Amount", typeof(double));
			t.Columns.Add("Name", typeof(string));
			t.Columns.Add("Date", typeof(DateTime));
			t.Columns.Add("Duration", typeof(TimeSpan));
			t.Columns.Add("Paid", typeof(bool));
			t.Rows.Add(1, 5.0, "Joanna", new DateTime(2020, 3, 2, 9, 0, 0), TimeSpan.FromMinutes(30), true);     // Monday, week 1
			t.Rows.Add(2, 10.0, "Bob", new DateTime(2020, 3, 10, 14, 0, 0), TimeSpan.FromHours(2), false);     // Tuesday, week 2
			t.Rows.Add(3, 15.0, "Diana", new DateTime(2020, 3, 15, 8, 30, 0), TimeSpan.FromHours(1), true);    // Sunday, week 3
			t.Rows.Add(4, 20.0, "Carl", new DateTime(2020, 3, 15, 23, 0, 0), TimeSpan.FromHours(5), false);    // Sunday, week 3
			t.Rows.Add(5, 25.0, "Hannah", new DateTime(2020, 3, 16, 0, 0, 0), TimeSpan.FromDays(1), true);    // Monday, week 3
			t.Rows.Add(6, 30.0, "Eve", new DateTime(2020, 4, 8, 12, 0, 0), TimeSpan.FromMinutes(90), false);   // Wednesday, week 2
			return t;
		}

		readonly Consumer consumer;
		readonly AnalysisDataTransformer transformer;

		public ConditionEditorTests()
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			consumer = new Consumer();
			consumer.DataSource = Sales();
			consumer.FillFromSchema();
			transformer = new AnalysisDataTransformer();
			consumer.Transformers.Add(transformer);
		}

		DataField Field(string id)
		{
			return consumer.DataFields.Cast<DataField>().First(f => f.ID == id);
		}

		FilterConditionCollection NewFilter()
		{
			return FilterConditionCollection.Create(null, consumer.DataFields);
		}

		// The ids of the rows that pass the filter as the transformer's item filter.
		int[] Passing(IFilteringCondition filter)
		{
			transformer.ItemsFilter = filter;
			consumer.ReadData();
			var ids = new List<int>();
			foreach (object item in consumer.GetDataItems())
				ids.Add((int)((DataRow)item)["Id"]);
			ids.Sort();
			return ids.ToArray();
		}

		static IEnumerable<Control> All(Control root)
		{
			foreach (Control c in root.Controls)
			{
				yield return c;
				foreach (Control d in All(c))
					yield return d;
			}
		}

		static T Find<T>(Control root, string name = null) where T : Control
		{
			return All(root).OfType<T>().First(c => name == null || c.Name == name);
		}

		// The condition-type drop-down of the container (the date editors hold a drop-down of
		// their own, of a derived type).
		static DropDownImageButton TypeSelector(ConditionEditorContainer container)
		{
			return All(container).OfType<DropDownImageButton>().First(b => b.GetType() == typeof(DropDownImageButton));
		}

		static string[] TypeNames(ConditionEditorContainer container)
		{
			return TypeSelector(container).Items.Select(o => o.Text).ToArray();
		}

		// Picks a condition type as the user does in the drop-down and returns the editor shown.
		static ConditionEditorBase Choose(ConditionEditorContainer container, string displayName)
		{
			DropDownImageButton selector = TypeSelector(container);
			selector.SelectedIndex = selector.Items.FindIndex(o => o.Text == displayName);
			var editor = (ConditionEditorBase)selector.SelectedValue;
			Assert.True(editor.Visible);
			return editor;
		}

		static ConditionEditorBase Shown(ConditionEditorContainer container)
		{
			return (ConditionEditorBase)TypeSelector(container).SelectedValue;
		}

		// Opens the field's filter editor on a form, lets the caller drive it, and returns the
		// condition it gives.
		static TreeFieldFilteringConditionContainer Edit(ConditionEditorContainer container, Action<ConditionEditorContainer> drive)
		{
			using (var form = new Form())
			{
				form.Controls.Add(container);
				form.Show();
				drive(container);
				Application.DoEvents();
				return container.Condition;
			}
		}

		FilterConditionCollection FilterOf(DataField field, params TreeFieldFilteringConditionContainer[] conditions)
		{
			FilterConditionCollection filter = NewFilter();
			FieldFiltering filtering = filter[field];
			filtering.FilterOn = true;
			foreach (var c in conditions)
				filtering.Conditions.Add(c);
			return filter;
		}

		[Fact]
		public void NumericEditorBuildsComparisonsAndReopensOnThem()
		{
			DataField amount = Field("Amount");
			ConditionEditorContainer editor = ((IDataFieldEx)amount).GetFilterEditor();
			// The field set again offers each type once and tells of a choice once.
			editor.DataField = amount;
			int changes = 0;
			editor.ConditionChanged += delegate { changes++; };

			var condition = Edit(editor, c =>
			{
				Assert.Equal(new[] { "Equals", "Not equals", "Greater than", "Greater than or equal", "Less than", "Less than or equal" }, TypeNames(c));
				changes = 0;
				Choose(c, "Greater than");
				Assert.Equal(1, changes);
				changes = 0;
				Find<NumericUpDown>(Shown(c)).Value = 15;
			});
			Assert.Equal(1, changes);
			Assert.True(condition.Mandatory);
			Assert.Equal(new[] { 4, 5, 6 }, Passing(FilterOf(amount, condition)));

			ConditionEditorContainer reopened = ((IDataFieldEx)amount).GetFilterEditor(condition);
			Edit(reopened, c =>
			{
				Assert.Equal("Greater than", TypeSelector(c).Text);
				Assert.Equal(15m, Find<NumericUpDown>(Shown(c)).Value);
				// Switching the type carries the value over.
				Choose(c, "Less than or equal");
			});
			Assert.Equal(new[] { 1, 2, 3 }, Passing(FilterOf(amount, reopened.Condition)));
		}

		[Fact]
		public void StringEditorMatchesTextAndNegations()
		{
			DataField name = Field("Name");
			ConditionEditorContainer editor = ((IDataFieldEx)name).GetFilterEditor();
			var contains = Edit(editor, c =>
			{
				Assert.Equal(12, TypeNames(c).Length);
				Choose(c, "Contains text");
				Find<TextBox>(Shown(c)).Text = "an";
			});
			Assert.Equal(new[] { 1, 3, 5 }, Passing(FilterOf(name, contains)));

			Edit(((IDataFieldEx)name).GetFilterEditor(contains), c =>
			{
				Assert.Equal("Contains text", TypeSelector(c).Text);
				Assert.Equal("an", Find<TextBox>(Shown(c)).Text);
			});

			// The negated matches build their own tree: no field or value is added twice.
			var notStarts = Edit(((IDataFieldEx)name).GetFilterEditor(), c =>
			{
				Choose(c, "Does not starts with");
				Find<TextBox>(Shown(c)).Text = "D";
			});
			Assert.Equal(new[] { 1, 2, 4, 5, 6 }, Passing(FilterOf(name, notStarts)));

			// An empty text with "contains" lets every row through.
			var empty = Edit(((IDataFieldEx)name).GetFilterEditor(), c => Choose(c, "Contains text"));
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Passing(FilterOf(name, empty)));
		}

		[Fact]
		public void DateEditorComparesAtTheChosenLevel()
		{
			DataField date = Field("Date");
			var sameDay = Edit(((IDataFieldEx)date).GetFilterEditor(), c =>
			{
				Assert.Equal(10, TypeNames(c).Length);
				ConditionEditorBase shown = Choose(c, "Equals");
				Find<DateTimePicker>(shown).Value = new DateTime(2020, 3, 15, 12, 0, 0);
				TypeSelectorOf(shown).SelectedValue = (int)DateTimeLevel.Day;
			});
			Assert.Equal(new[] { 3, 4 }, Passing(FilterOf(date, sameDay)));

			// "Less than or equal" at Day level keeps the whole chosen day.
			var upTo = Edit(((IDataFieldEx)date).GetFilterEditor(), c =>
			{
				ConditionEditorBase shown = Choose(c, "Less than or equal");
				TypeSelectorOf(shown).SelectedValue = (int)DateTimeLevel.Day;
				Find<DateTimePicker>(shown).Value = new DateTime(2020, 3, 15, 10, 0, 0);
			});
			Assert.Equal(new[] { 1, 2, 3, 4 }, Passing(FilterOf(date, upTo)));

			// "Greater than" at Month of year level: months after March.
			var after = Edit(((IDataFieldEx)date).GetFilterEditor(), c =>
			{
				ConditionEditorBase shown = Choose(c, "Greater than");
				TypeSelectorOf(shown).SelectedValue = (int)DateTimeLevel.MonthOfYear;
				Find<DateTimePicker>(shown).Value = new DateTime(2019, 3, 1);
			});
			Assert.Equal(new[] { 6 }, Passing(FilterOf(date, after)));

			// At Month and year level the comparisons are chronological: from April 2019 on
			// passes March 2020, up to March 2021 passes April 2020.
			foreach (var bound in new[] { Tuple.Create("Greater than or equal", new DateTime(2019, 4, 1)), Tuple.Create("Less than or equal", new DateTime(2021, 3, 1)) })
			{
				var monthly = Edit(((IDataFieldEx)date).GetFilterEditor(), c =>
				{
					ConditionEditorBase shown = Choose(c, bound.Item1);
					TypeSelectorOf(shown).SelectedValue = (int)DateTimeLevel.MonthAndYear;
					Find<DateTimePicker>(shown).Value = bound.Item2;
				});
				Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Passing(FilterOf(date, monthly)));
			}

			Edit(((IDataFieldEx)date).GetFilterEditor(upTo), c =>
			{
				Assert.Equal("Less than or equal", TypeSelector(c).Text);
				Assert.Equal((int)DateTimeLevel.Day, TypeSelectorOf(Shown(c)).SelectedValue);
				Assert.Equal(new DateTime(2020, 3, 15), Find<DateTimePicker>(Shown(c)).Value.Date);
			});
		}

		static DropDownImageButton TypeSelectorOf(ConditionEditorBase editor)
		{
			return Find<DropDownImageButton>(editor);
		}

		[Fact]
		public void TimeSpanEditorComparesDurations()
		{
			DataField duration = Field("Duration");
			var atLeast = Edit(((IDataFieldEx)duration).GetFilterEditor(), c =>
			{
				Assert.Equal(6, TypeNames(c).Length);
				Choose(c, "Greater than or equal");
				Find<TimeSpanEditUserControl>(Shown(c)).Value = TimeSpan.FromHours(2);
			});
			Assert.Equal(new[] { 2, 4, 5 }, Passing(FilterOf(duration, atLeast)));

			Edit(((IDataFieldEx)duration).GetFilterEditor(atLeast), c =>
			{
				Assert.Equal("Greater than or equal", TypeSelector(c).Text);
				Assert.Equal(TimeSpan.FromHours(2), Find<TimeSpanEditUserControl>(Shown(c)).Value);
			});
		}

		[Fact]
		public void DayAndWeekEditorsSelectDaysAndWeeks()
		{
			DataField date = Field("Date");
			var days = Edit(((IDataFieldEx)date).GetFilterEditor(), c =>
			{
				ConditionEditorBase shown = Choose(c, "Day of week");
				Find<CheckBox>(shown, "m_checkMonday").Checked = true;
				Find<CheckBox>(shown, "m_checkWednesday").Checked = true;
			});
			Assert.Equal(new[] { 1, 5, 6 }, Passing(FilterOf(date, days)));

			Edit(((IDataFieldEx)date).GetFilterEditor(days), c =>
			{
				Assert.Equal("Day of week", TypeSelector(c).Text);
				Assert.True(Find<CheckBox>(Shown(c), "m_checkMonday").Checked);
				Assert.False(Find<CheckBox>(Shown(c), "m_checkSunday").Checked);
			});

			var notWeek = Edit(((IDataFieldEx)date).GetFilterEditor(), c =>
			{
				ConditionEditorBase shown = Choose(c, "Not week of month");
				Find<CheckBox>(shown, "m_thirdCheck").Checked = true;
			});
			Assert.Equal(new[] { 1, 2, 6 }, Passing(FilterOf(date, notWeek)));

			// No day ticked is the editor's "nothing": the filter passes no row.
			var none = Edit(((IDataFieldEx)date).GetFilterEditor(), c => Choose(c, "Day of week"));
			Assert.Empty(Passing(FilterOf(date, none)));
		}

		[Fact]
		public void BooleanEditorPassesTrueOrFalseRows()
		{
			DataField paid = Field("Paid");
			var unpaid = Edit(((IDataFieldEx)paid).GetFilterEditor(), c =>
			{
				Assert.Equal(new[] { "Equals" }, TypeNames(c));
				Assert.False(TypeSelector(c).Enabled);
				Find<RadioButton>(Shown(c), "m_trueRadio").Checked = true;
				Find<RadioButton>(Shown(c), "m_falseRadio").Checked = true;
			});
			Assert.Equal(new[] { 2, 4, 6 }, Passing(FilterOf(paid, unpaid)));

			Edit(((IDataFieldEx)paid).GetFilterEditor(unpaid), c =>
				Assert.True(Find<RadioButton>(Shown(c), "m_falseRadio").Checked));
		}

		[Fact]
		public void CollectionCombinesMandatoryAndOptionalConditionsAndIsCreatedFromATree()
		{
			DataField amount = Field("Amount");
			DataField name = Field("Name");
			TreeFieldFilteringConditionContainer low = new ConditionEditorBase.EqualFilteringCondition<double>(amount, 5.0);
			TreeFieldFilteringConditionContainer high = new ConditionEditorBase.EqualFilteringCondition<double>(amount, 30.0);
			low.Mandatory = high.Mandatory = false;
			FilterConditionCollection filter = FilterOf(amount, low, high);
			Assert.Equal(new[] { 1, 6 }, Passing(filter));

			// A mandatory condition on another field must hold as well.
			var withE = Edit(((IDataFieldEx)name).GetFilterEditor(), c =>
			{
				Choose(c, "Contains text");
				Find<TextBox>(Shown(c)).Text = "e";
			});
			filter[name].FilterOn = true;
			filter[name].Conditions.Add(withE);
			Assert.Equal(new[] { 6 }, Passing(filter));

			// Editing a condition already in the collection changes what passes.
			Edit(((IDataFieldEx)name).GetFilterEditor(withE), c => Find<TextBox>(Shown(c)).Text = "J");
			Assert.Equal(new[] { 1 }, Passing(filter));

			// A field whose filter is off adds nothing.
			filter[name].FilterOn = false;
			Assert.Equal(new[] { 1, 6 }, Passing(filter));

			// Conditions loaded into the collection replace those it filtered by before.
			var saved = new System.IO.StringWriter();
			using (var xml = System.Xml.XmlWriter.Create(saved))
				new SysaVo.WinForms.Internal.XmlPersistWriter(xml).WriteObject("Filter", FilterOf(amount, high), null);
			var document = new System.Xml.XmlDocument();
			document.LoadXml(saved.ToString());
			((SysaVo.WinForms.Internal.IPersistable)filter).Load(new SysaVo.WinForms.Internal.XmlPersistReader(document.DocumentElement));
			Assert.Equal(new[] { 6 }, Passing(filter));

			// Create splits a tree into per-field conditions: an And of a mandatory comparison
			// and an Or group of optional ones, and a week of month read back as the same week.
			DataField date = Field("Date");
			IOperand<bool> tree = new And(
				new And(
					new NumericGreaterThanEqual((NumericDataField)amount, 10.0),
					new NumericEqual(new NumericLeaf { Value = 3.0 }, new DateTimeWeekOfMonth((DateTimeDataField)date))),
				new Or(
					new StringStartsWith((StringDataField)name, "D"),
					new StringEndsWith((StringDataField)name, "l")));
			var given = new TreeFilteringCondition { Tree = tree };
			int[] expected = Passing(given);
			Assert.Equal(new[] { 3, 4 }, expected);

			FilterConditionCollection created = FilterConditionCollection.Create(given, consumer.DataFields);
			Assert.Equal(new[] { true }, created[amount].Conditions.Select(c => c.Mandatory));
			Assert.Equal(new[] { false, false }, created[name].Conditions.Select(c => c.Mandatory));
			TreeFieldFilteringConditionContainer week = created[date].Conditions.Single();
			Assert.Equal(expected, Passing(created));

			Edit(((IDataFieldEx)date).GetFilterEditor(week), c =>
			{
				Assert.Equal("Week of month", TypeSelector(c).Text);
				Assert.True(Find<CheckBox>(Shown(c), "m_thirdCheck").Checked);
				Assert.False(Find<CheckBox>(Shown(c), "m_fourthCheck").Checked);
			});

			// A constant on the left reads from the field's side: 20 < Amount is Amount > 20. Not
			// Sunday (day 0) is a negated day of week.
			var mirrored = new TreeFilteringCondition
			{
				Tree = new And(
					new NumericLessThan(new NumericLeaf { Value = 20.0 }, (NumericLeaf)(NumericDataField)amount),
					new NumericNotEqual(new DateTimeDayOfWeek((DateTimeDataField)date), new NumericLeaf { Value = 0.0 }))
			};
			Assert.Equal(new[] { 5, 6 }, Passing(mirrored));
			Assert.Equal(new[] { 5, 6 }, Passing(FilterConditionCollection.Create(mirrored, consumer.DataFields)));

			// A month of 13 names no month: the tree is kept whole and passes no row.
			var noMonth = new TreeFilteringCondition { Tree = new NumericEqual(new DateTimeMonthOfYear((DateTimeDataField)date), new NumericLeaf { Value = 13.0 }) };
			Assert.Empty(Passing(FilterConditionCollection.Create(noMonth, consumer.DataFields)));

			// A collection is taken as it is; anything else is wrapped.
			Assert.Same(created, FilterConditionCollection.Create(created, consumer.DataFields));
		}
	}
}
