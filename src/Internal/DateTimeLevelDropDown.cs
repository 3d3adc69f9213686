/*
 * Offers a drop-down of date/time filter levels suited to the content type of a DateTimeDataField.
 * It keeps a set of attached DateTimePicker controls showing values at the chosen level.
 * SetDataField must be called first, since it fills the option list and sets the initial
 * selection. Pickers are added through the collection returned by GetDateTimePickers, and each
 * added picker is switched to a custom format matching the current level. Changing the selection,
 * by the user or through SetSelectedLevel, rewrites every attached picker's format and then raises
 * LevelChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using SysaVo.WinForms.Internal.UI;

using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Handles the special case of a DateTimePicker enclosed in a DropDownButton
	/// </summary>
	[DefaultEvent("LevelChanged")]
	internal class DateTimeLevelDropDown : DropDownImageButton
	{
		const string HOURSMINSSECS = "hh:mm:ss tt";
		const string DATETIMEALL = "dd MMM,yyyy - hh:mm:ss tt";
		const string DATESALL = "dd MMM,yyyy";
		const string DATEDAY = "dd";
		const string DATEMONTH = "MMMM";
		const string DATEYEAR = "yyyy";
		const string DATEMONTHYEAR = "MMMM,yyyy";

		/// <summary>
		/// Created lazily by GetDateTimePickers, so the change handler is attached exactly once.
		/// </summary>
		MonitoredCollection<DateTimePicker> m_pickers;
		DateTimeDataField m_dataField;

		/// <summary>
		/// Indexed by the numeric value of the selected DateTimeLevel, so the order here must
		/// follow that enum's values. A level whose value falls outside these seven entries would
		/// make CurrentFormatString throw.
		/// </summary>
		static readonly string[] m_formatStrings = new string[] { DATETIMEALL, HOURSMINSSECS, DATESALL, DATEDAY, DATEMONTH, DATEYEAR, DATEMONTHYEAR };
		
		public DateTimeLevelDropDown()
		{
		}

		/// <summary>
		/// For internal use only.
		/// </summary>
		/// <param name="dataField">DataField to set</param>
		public void SetDataField(DateTimeDataField dataField)
		{
			m_dataField = dataField;
			FillList();
		}

		/// <summary>
		/// Time-only fields get the two time levels, date-only fields get the five date levels, and
		/// any other content type gets all seven. Each option stores its level as an int, which
		/// GetSelectedLevel casts back.
		/// </summary>
		private void FillList()
		{
			if (m_dataField.ContentType == DateTimeDataField.DateTimeContent.Time) 
			{
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.ExactTime, Text = Resources.FilterLevelExactTime });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.Time, Text = Resources.FilterLevelTime });
				this.SelectedIndex = 0;
			}
			else if (m_dataField.ContentType == DateTimeDataField.DateTimeContent.Date)
			{
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.Day, Text = Resources.FilterLevelDay });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.DayOfMonth, Text = Resources.FilterLevelDayOfMonth });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.MonthOfYear, Text = Resources.FilterLevelMonthOfYear });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.Year, Text = Resources.FilterLevelYear });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.MonthAndYear, Text = Resources.FilterLevelMonthAndYear });
				this.SelectedIndex = 0;
			}
			else
			{
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.ExactTime, Text = Resources.FilterLevelExactTime });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.Time, Text = Resources.FilterLevelTime });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.Day, Text = Resources.FilterLevelDay });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.DayOfMonth, Text = Resources.FilterLevelDayOfMonth });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.MonthOfYear, Text = Resources.FilterLevelMonthOfYear });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.Year, Text = Resources.FilterLevelYear });
				Items.Add(new DropDownButtonOption() { Value = (int)DateTimeLevel.MonthAndYear, Text = Resources.FilterLevelMonthAndYear });
				// Index 2 selects Day in the combined list, the same level the date-only case
				// starts on.
				this.SelectedIndex = 2;
			}
		}
			

		string CurrentFormatString
		{
			get
			{
				return m_formatStrings[(int)this.GetSelectedLevel()];
			}
		}

		private void ChangePickerFormatStrings()
		{
			foreach (DateTimePicker picker in this.GetDateTimePickers())
			{
				picker.CustomFormat = this.CurrentFormatString;
			}
		}

		private void m_pickers_CollectionChanged(object sender, ListChangedEventArgs e)
		{
			// Only additions are handled; other list changes leave the pickers untouched.
			if (e.ListChangedType != ListChangedType.ItemAdded) return;
			DateTimePicker picker = m_pickers[e.NewIndex];
			// CustomFormat has no effect unless Format is Custom.
			picker.Format = DateTimePickerFormat.Custom;
			picker.CustomFormat = this.CurrentFormatString;
			picker.DropDown += new EventHandler(m_picker_DropDown);
			picker.CloseUp += new EventHandler(m_picker_CloseUp);
		}

		private void m_picker_DropDown(object sender, EventArgs e)
		{
			// Marks the top-level control while a picker's calendar is open; CloseUp clears the
			// mark again.
			TopLevelControl.Tag = typeof(DateTimePicker);
		}

		private void m_picker_CloseUp(object sender, EventArgs e)
		{
			TopLevelControl.Tag = null;
		}

		public MonitoredCollection<DateTimePicker> GetDateTimePickers()
		{
			if (m_pickers == null) 
			{
				m_pickers = new MonitoredCollection<DateTimePicker>();
				m_pickers.CollectionChanged += new ListChangedEventHandler(m_pickers_CollectionChanged);
			}
			return m_pickers;
		}

		public DateTimeLevel GetSelectedLevel()
		{
			// Casts back the int that FillList stored in each option.
			return (DateTimeLevel)SelectedValue;
		}

		public void SetSelectedLevel(DateTimeLevel value)
		{
			// Assigning only on a real change avoids reformatting the pickers and raising
			// LevelChanged when that level is already selected.
			if ((DateTimeLevel)SelectedValue != value) SelectedValue = (int)value;
		}

		protected override void OnSelectedValueChanged(object sender)
		{
			base.OnSelectedValueChanged(sender);
			// Pickers are reformatted before LevelChanged fires, so handlers already see the new
			// format.
			ChangePickerFormatStrings();
			OnLevelChanged(EventArgs.Empty);
		}

		protected void OnLevelChanged(EventArgs e)
		{
			if (LevelChanged != null) LevelChanged(this, e);
		}

		public event EventHandler LevelChanged;
	}
}
