using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal.UI;
using Xunit;

namespace SysaVo.WinForms.Data.Tests
{
	/// <summary>
	/// The editor control of each kind of grouping, opened on a form and driven as a user drives
	/// it: it shows the grouping's values, and an edit is in the grouping and changes its groups.
	/// </summary>
	public class GroupingEditorTests
	{
		static readonly DataFieldCollection NoFields = new DataFieldCollection();
		// The extra last row of each list of the list-of-values editor.
		const string AddNew = "Add as new?";

		public GroupingEditorTests()
		{
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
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

		static DataField.GroupDefinition Group(DataField field, object value)
		{
			return field.GroupMembership.CreateGroupFromValue(value, SortDirection.Ascending, NoFields);
		}

		static bool Together(DataField field, object a, object b)
		{
			return Group(field, a).Belongs(b);
		}

		// A click of the mouse on a control.
		static void Click(Control control)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
		}

		// A key typed into a control.
		static void Press(Control control, char key)
		{
			typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { new KeyPressEventArgs(key) });
		}

		// Lets the form's timers and messages run for the given time.
		static void Wait(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		// The unit boxes of a time span editor, each of which must lie inside it.
		static NumericUpDown[] Units(TimeSpanEditUserControl editor)
		{
			NumericUpDown[] units = All(editor).OfType<NumericUpDown>().ToArray();
			foreach (NumericUpDown unit in units)
				Assert.True(editor.ClientRectangle.Contains(editor.RectangleToClient(unit.RectangleToScreen(unit.ClientRectangle))), editor.Format + ": a box lies outside");
			return units;
		}

		// Opens the grouping's editor on a shown form and lets the caller drive it.
		static void Edit(DataField field, Action<Control> drive)
		{
			Control editor = ((IGroupMembershipEx)field.GroupMembership).GetInputControls();
			using (var form = new Form())
			{
				form.Controls.Add(editor);
				form.Show();
				Application.DoEvents();
				drive(editor);
				Application.DoEvents();
			}
		}

		[Fact]
		public void FixedSizeEditorsSetOriginAndSize()
		{
			var numbers = new NumericDataField();
			var byTen = NumericDataField.GroupMemberships.FixedSizeInterval;
			byTen.Size = 10;
			numbers.GroupMembership = byTen;
			Assert.True(Together(numbers, 12.0, 17.0));

			Edit(numbers, editor =>
			{
				NumericUpDown size = Find<NumericUpDown>(editor, "m_numericUpDownSize");
				Assert.Equal(10m, size.Value);
				size.Value = 5;
				// A negative origin can be entered.
				Find<NumericUpDown>(editor, "m_numericUpDownOrigin").Value = -3;
			});
			Assert.Equal(5.0, byTen.Size);
			Assert.Equal(-3.0, byTen.Origin);
			Assert.False(Together(numbers, 12.0, 17.0));
			Assert.True(Together(numbers, 7.0, 11.0));
			// A size below one is shown as it is.
			byTen.Size = 0.5;
			Edit(numbers, editor => Assert.Equal(0.5m, Find<NumericUpDown>(editor, "m_numericUpDownSize").Value));

			var durations = new TimeSpanDataField();
			var byHour = TimeSpanDataField.GroupMemberships.FixedSizeInterval;
			byHour.Size = TimeSpan.FromHours(1);
			durations.GroupMembership = byHour;
			Assert.True(Together(durations, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(50)));

			Edit(durations, editor =>
			{
				TimeSpanEditUserControl size = Find<TimeSpanEditUserControl>(editor, "m_timeSpanEditUserControlSize");
				Assert.Equal(TimeSpan.FromHours(1), size.Value);
				Assert.Equal("0:1:00:00.000", size.Text);
				// The user enters 1 hour 30 minutes in the unit boxes (days, hours, minutes, seconds, ms).
				NumericUpDown[] units = Units(size);
				units[2].Value = 30;
			});
			Assert.Equal(new TimeSpan(1, 30, 0), byHour.Size);
			Assert.True(Together(durations, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(80)));
			Assert.False(Together(durations, TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(100)));

			var dates = new DateTimeDataField();
			var byDay = DateTimeDataField.GroupMemberships.FixedSizeInterval;
			byDay.Size = TimeSpan.FromDays(1);
			dates.GroupMembership = byDay;
			Edit(dates, editor =>
			{
				TimeSpanEditUserControl size = Find<TimeSpanEditUserControl>(editor);
				Units(size);
				Assert.Equal(TimeSpan.FromDays(1), size.Value);
				size.Value = TimeSpan.FromDays(7);
			});
			Assert.Equal(TimeSpan.FromDays(7), byDay.Size);
		}

		[Fact]
		public void VariableSizeEditorsEditAndAddIntervals()
		{
			var numbers = new NumericDataField();
			var ranges = NumericDataField.GroupMemberships.VariableSizeInterval;
			ranges.Intervals.Add(new DataField.IntervalDefinition<double> { Size = 10 });
			ranges.Intervals.Add(new DataField.IntervalDefinition<double> { Size = 10 });
			numbers.GroupMembership = ranges;
			Assert.True(Together(numbers, 3.0, 8.0));

			Edit(numbers, editor =>
			{
				// The first interval is selected when the editor opens.
				NumericUpDown size = Find<NumericUpDown>(editor, "m_numericUpDownSize");
				Assert.Equal(10m, size.Value);
				size.Value = 4;
				Find<TextBox>(editor, "m_textBoxGroupTitle").Text = "Small";
				// "Add after" inserts an interval behind the selected one and selects it.
				Click(Find<PictureBox>(editor, "m_pictureBoxAddAfter"));
				size.Value = 2;
			});
			Assert.Equal(new[] { 4.0, 2.0, 10.0 }, ranges.Intervals.Select(i => i.Size));
			Assert.Equal("Small", ranges.Intervals[0].Title);
			Assert.False(Together(numbers, 3.0, 8.0));
			Assert.True(Together(numbers, 4.5, 5.5));

			// The editors of intervals sized by time spans, for durations, dates and times of day.
			var durations = new TimeSpanDataField();
			var byDuration = TimeSpanDataField.GroupMemberships.VariableSizeInterval;
			durations.GroupMembership = byDuration;
			var dates = new DateTimeDataField();
			var byDate = DateTimeDataField.GroupMemberships.VariableSizeInterval;
			dates.GroupMembership = byDate;
			var times = new DateTimeDataField();
			var byTime = DateTimeDataField.GroupMemberships.VariableSizeTimeInterval;
			times.GroupMembership = byTime;
			var edited = new Dictionary<DataField, IList<DataField.IntervalDefinition<TimeSpan>>>
			{
				{ durations, byDuration.Intervals }, { dates, byDate.Intervals }, { times, byTime.Intervals },
			};
			foreach (DataField field in edited.Keys)
			{
				var intervals = edited[field];
				intervals.Add(new DataField.IntervalDefinition<TimeSpan> { Size = TimeSpan.FromHours(1) });
				Edit(field, editor =>
				{
					TimeSpanEditUserControl size = Find<TimeSpanEditUserControl>(editor, "m_timeSpanEditUserControlSize");
					Units(size);
					Assert.Equal(TimeSpan.FromHours(1), size.Value);
					size.Value = TimeSpan.FromHours(2);
				});
				Assert.Equal(TimeSpan.FromHours(2), intervals[0].Size);
			}

			var names = new StringDataField();
			var letters = StringDataField.GroupMemberships.Interval;
			names.GroupMembership = letters;
			Edit(names, editor =>
			{
				Click(Find<PictureBox>(editor, "m_pictureBoxAddAfter"));
				Find<TextBox>(editor, "m_textBoxFrom").Text = "A";
				Find<TextBox>(editor, "m_textBoxTo").Text = "M";
			});
			Assert.Equal("A", letters.Intervals.Single().From);
			Assert.Equal("M", letters.Intervals.Single().To);
			Assert.True(Together(names, "Bob", "Carl"));
			Assert.False(Together(names, "Bob", "Zoe"));
		}

		[Fact]
		public void ListOfValuesEditorMovesAValueIntoAGroup()
		{
			var names = new StringDataField();
			var teams = StringDataField.GroupMemberships.ListOfValues;
			var red = new StringDataField.ListOfValuesItem("Red", "Ann", "Cy", "Di", "Ed", "Flo", "Gus");
			teams.List.Add(red);
			names.GroupMembership = teams;
			Assert.Equal("Red", Group(names, "Ann").Title);
			Assert.Equal("Bob", Group(names, "Bob").Title);

			Edit(names, editor =>
			{
				EditableCheckedListBox groups = Find<EditableCheckedListBox>(editor, "m_editableCheckedListBoxGroups");
				EditableCheckedListBox values = Find<EditableCheckedListBox>(editor, "m_editableCheckedListBoxGroupValues");
				Assert.Equal(new[] { "Red", AddNew }, groups.Items.Cast<object>().Select(o => o.ToString()));
				groups.SelectedIndex = 0;
				Assert.Equal(new[] { "Ann", "Cy", "Di", "Ed", "Flo", "Gus", AddNew }, values.Items.Cast<string>());
				// The user opens the "add new" row of the values, types a name and presses Enter.
				values.SelectedIndex = 6;
				values.ShowEditTextBox();
				TextBox box = Find<TextBox>(values);
				box.Text = "Bob";
				typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { new KeyEventArgs(Keys.Return) });
				// The user renames the group and leaves the box.
				groups.SelectedIndex = 0;
				groups.ShowEditTextBox();
				Find<TextBox>(groups).Text = "Crimson";
				values.Focus();
				Application.DoEvents();
				// The user clicks the remove button at the right end of the row "Cy"; the list is
				// longer than the box, so the button sits left of the scroll bar.
				values.SelectedIndex = 1;
				System.Drawing.Rectangle row = values.GetItemRectangle(1);
				var click = new MouseEventArgs(MouseButtons.Left, 1, values.Width - SystemInformation.VerticalScrollBarWidth - 11, row.Y + row.Height / 2, 0);
				typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(values, new object[] { click });
			});
			Assert.Equal(new[] { "Ann", "Di", "Ed", "Flo", "Gus", "Bob" }, red.Values);
			Assert.Equal("Crimson", red.Title);
			Assert.Equal("Crimson", Group(names, "Bob").Title);
			Assert.Equal("Cy", Group(names, "Cy").Title);

			// A list box with its check boxes on, as the designer leaves it by default, has them.
			var box = new EditableCheckedListBox();
			Assert.False(System.ComponentModel.TypeDescriptor.GetProperties(box)["ShowCheckBox"].ShouldSerializeValue(box));
		}

		[Fact]
		public void MonthAndWeekEditorsMergeYearsAndMonths()
		{
			var dates = new DateTimeDataField();
			var months = DateTimeDataField.GroupMemberships.Month;
			dates.GroupMembership = months;
			var january2020 = new DateTime(2020, 1, 5);
			var january2021 = new DateTime(2021, 1, 5);
			Assert.False(Together(dates, january2020, january2021));

			Edit(dates, editor =>
			{
				CheckBox mergeYears = Find<CheckBox>(editor, "m_mergeYearsCheckBox");
				Assert.False(mergeYears.Checked);
				mergeYears.Checked = true;
			});
			Assert.True(months.MergeYears);
			Assert.True(Together(dates, january2020, january2021));

			var weeks = DateTimeDataField.GroupMemberships.Week;
			dates.GroupMembership = weeks;
			// The first weeks of January and of February 2020.
			var week1January = new DateTime(2020, 1, 1);
			var week1February = new DateTime(2020, 2, 1);
			Assert.False(Together(dates, week1January, week1February));
			Edit(dates, editor =>
			{
				CheckBox mergeMonths = Find<CheckBox>(editor, "m_mergeMonthsCheckBox");
				Assert.False(mergeMonths.Checked);
				mergeMonths.Checked = true;
			});
			Assert.True(weeks.MergeMonths);
			Assert.False(weeks.MergeYears);
			Assert.True(Together(dates, week1January, week1February));
		}

		[Fact]
		public void TitleEditorOffersMacrosAndSetsTheTitle()
		{
			var numbers = new NumericDataField();
			var byTen = NumericDataField.GroupMemberships.FixedSizeInterval;
			byTen.Size = 10;
			numbers.GroupMembership = byTen;
			string before = byTen.Title;
			Assert.Equal(before, Group(numbers, 5.0).Title);

			Edit(numbers, editor =>
			{
				MacroEditUserControl title = Find<MacroEditUserControl>(editor);
				Assert.Equal(before, title.Text);
				Assert.Equal(new[] { "From", "To" }, title.Macros.OrderBy(m => m));
				// Typing "{" drops down the list of these macros; the user types "Fr" into the list
				// and takes the macro it selects with Enter.
				RichTextBox box = Find<RichTextBox>(title);
				box.Text = string.Empty;
				Press(box, '{');
				box.SelectedText = "{";
				Assert.True(title.IsDropDownVisible);
				var list = (ListBox)typeof(MacroEditUserControl).GetField("m_listBoxMacros", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(title);
				Assert.Equal(new[] { "From", "To" }, list.Items.Cast<string>());
				Press(list, 'F');
				Press(list, 'r');
				Assert.Equal("From", list.SelectedItem);
				Press(list, '\r');
				Assert.False(title.IsDropDownVisible);
				Assert.Equal("{From}", title.Text);
				title.Text += " to {To}";
				// The title is written once the user pauses typing.
				Assert.Equal(before, byTen.Title);
				Wait(1500);
			});
			Assert.Equal("{From} to {To}", byTen.Title);
			Assert.Equal("0.00 to 10.00", Group(numbers, 5.0).Title);
			Assert.Equal("10.00 to 20.00", Group(numbers, 15.0).Title);
		}
	}
}
