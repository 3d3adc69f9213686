/*
 * Two WinForms editors for date/time group memberships. The first edits a variable-size
 * time-interval grouping: the origin time, each interval's size and title, and the titles of the
 * lower and upper groups. It drives an IntervalEditControl and writes every edit straight back
 * into the grouping object. Two flags decide where the title box writes. Handlers are removed
 * while controls are filled from code, so the fill is not written back. The second editor mirrors
 * a week grouping's MergeYears and MergeMonths flags in two checkboxes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data
{
	internal class DateTimeVariableSizeTimeIntervalGroupMembershipControl : UserControl
	{
		IContainer components = null;
		Label labelOrigin;
		Label labelGroupSize;
		TextBox textBoxGroupTitle;
		Label labelGroupTitle;
		DateTimePicker dateTimePickerOrigin;
		TimeSpanEditUserControl timeSpanEditSize;
		/// <summary>
		/// Set only through GroupMembership. The setter casts it to
		/// VariableSizeTimeIntervalGrouping, so any other membership type throws there.
		/// </summary>
		DataField.IGroupMembership membership = null;
		IntervalEditControl<System.DateTime, System.TimeSpan> intervalEditControl;
		Button buttonDelete;
		Label labelIntervalRange;
		/// <summary>
		/// At most one of these is true. Together they pick where title text goes: the lower group,
		/// the upper group, or, when both are false, the selected interval.
		/// </summary>
		bool editingLowerTitle = false;
		bool editingUpperTitle = false;

		public DateTimeVariableSizeTimeIntervalGroupMembershipControl()
		{
			this.InitializeComponent();
			this.AutoSize = true;
			this.Dock = DockStyle.Fill;
		}

		public DataField.IGroupMembership GroupMembership
		{
			get
			{
				return this.membership;
			}
			set
			{
				this.membership = value;
				DateTimeDataField.VariableSizeTimeIntervalGrouping grouping = (DateTimeDataField.VariableSizeTimeIntervalGrouping) value;
				this.intervalEditControl.SubscribeIntervalAdded(new EventHandler(this.OnSelectedIntervalChanged));
				this.intervalEditControl.SubscribeUpperGroupClicked(new EventHandler(this.OnUpperGroupClicked));
				this.intervalEditControl.SubscribeLowerGroupClicked(new EventHandler(this.OnLowerGroupClicked));
				this.intervalEditControl.SetNumericGrouping((DataField.VariableSizeIntervalGrouping<System.DateTime, System.TimeSpan>) grouping);
				this.labelOrigin.Text = SysaVo.WinForms.Data.Resources.UIGroupingOrigin;
				this.labelGroupTitle.Text = SysaVo.WinForms.Data.Resources.UIGroupingGroupTitle;
				this.labelGroupSize.Text = SysaVo.WinForms.Data.Resources.UIGroupingSize;
				if (!string.IsNullOrEmpty(grouping.TimeSpanDisplayFormat))
				{
					this.timeSpanEditSize.Format = grouping.TimeSpanDisplayFormat;
				}
				DateTime dateTime;
				// DateTimePicker throws if Value is set below MinDate, so an earlier origin is
				// shown as MinDate. The grouping keeps its own Origin until the user edits the
				// picker.
				if (grouping.Origin <= this.dateTimePickerOrigin.MinDate)
				{
					dateTime = this.dateTimePickerOrigin.MinDate;
				}
				else
				{
					dateTime = grouping.Origin;
				}
				// In FirstRecord mode the range label is taken out of Controls. Later handlers
				// still set its Text, but it is not displayed.
				if (grouping.OriginMode == IntervalOriginMode.FirstRecord)
				{
					this.Controls.Remove(this.labelIntervalRange);
				}
				if (!string.IsNullOrEmpty(grouping.DateTimeDisplayFormat))
				{
					this.dateTimePickerOrigin.Format = DateTimePickerFormat.Custom;
					this.dateTimePickerOrigin.CustomFormat = grouping.DateTimeDisplayFormat;
					// Removes dots and fractional-second specifiers, so "HH:mm:ss.fff" becomes
					// "HH:mm:ss".
					this.dateTimePickerOrigin.CustomFormat = this.dateTimePickerOrigin.CustomFormat.Replace(".", "");
					this.dateTimePickerOrigin.CustomFormat = this.dateTimePickerOrigin.CustomFormat.Replace("F", "");
					this.dateTimePickerOrigin.CustomFormat = this.dateTimePickerOrigin.CustomFormat.Replace("f", "");
				}
				// Value is set before ValueChanged is subscribed, so a clamped MinDate is not
				// written back into grouping.Origin.
				this.dateTimePickerOrigin.Value = dateTime;
				this.dateTimePickerOrigin.ValueChanged += delegate(object sender, EventArgs e)
				{
					// The lambda captures this grouping. If GroupMembership is assigned again,
					// this handler stays attached but stops writing to the old object.
					if (!object.ReferenceEquals(this.membership, grouping)) return;
					grouping.Origin = this.dateTimePickerOrigin.Value;
				};
				this.timeSpanEditSize.ValueChanged += new EventHandler(this.OnSizeValueChanged);
				this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
			}
		}

		/// <summary>
		/// Switches the title box to the lower group's title. Size and delete are disabled because
		/// they only act on a selected interval. The title is loaded with the handler detached so
		/// loading it does not count as an edit.
		/// </summary>
		private void OnLowerGroupClicked(object sender, EventArgs e)
		{
			this.labelIntervalRange.Text = string.Empty;
			this.editingUpperTitle = false;
			this.editingLowerTitle = true;
			this.textBoxGroupTitle.Enabled = true;
			this.timeSpanEditSize.Enabled = false;
			this.buttonDelete.Enabled = false;
			this.textBoxGroupTitle.TextChanged -= new EventHandler(this.OnGroupTitleTextChanged);
			this.textBoxGroupTitle.Text = ((DateTimeDataField.VariableSizeTimeIntervalGrouping) this.membership).LowerGroupTitle;
			this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
		}

		/// <summary>
		/// Mirror of OnLowerGroupClicked for the upper group's title.
		/// </summary>
		private void OnUpperGroupClicked(object sender, EventArgs e)
		{
			this.labelIntervalRange.Text = string.Empty;
			this.editingUpperTitle = true;
			this.editingLowerTitle = false;
			this.textBoxGroupTitle.Enabled = true;
			this.timeSpanEditSize.Enabled = false;
			this.buttonDelete.Enabled = false;
			this.textBoxGroupTitle.TextChanged -= new EventHandler(this.OnGroupTitleTextChanged);
			this.textBoxGroupTitle.Text = ((DateTimeDataField.VariableSizeTimeIntervalGrouping) this.membership).UpperGroupTitle;
			this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
		}

		/// <summary>
		/// Routes the text by the editing flags. ResetSegments refreshes the interval display so a
		/// new interval title shows. If no flag is set and nothing is selected, the text is not
		/// stored.
		/// </summary>
		private void OnGroupTitleTextChanged(object sender, EventArgs e)
		{
			DateTimeDataField.VariableSizeTimeIntervalGrouping grouping = (DateTimeDataField.VariableSizeTimeIntervalGrouping) this.membership;
			if (this.editingLowerTitle)
			{
				grouping.LowerGroupTitle = this.textBoxGroupTitle.Text;
			}
			else
			{
				if (this.editingUpperTitle)
				{
					grouping.UpperGroupTitle = this.textBoxGroupTitle.Text;
				}
				else
				{
					if (this.intervalEditControl.GetNumericSelected() != null)
					{
						this.intervalEditControl.GetNumericSelected().Title = this.textBoxGroupTitle.Text;
						this.intervalEditControl.ResetSegments();
					}
				}
			}
		}

		/// <summary>
		/// Writes the new size into the selected interval and redraws the segments. The range label
		/// is recomputed because the interval's end time moved.
		/// </summary>
		private void OnSizeValueChanged(object sender, EventArgs e)
		{
			if (this.intervalEditControl.GetNumericSelected() != null)
			{
				this.intervalEditControl.GetNumericSelected().Size = this.timeSpanEditSize.Value;
				this.intervalEditControl.ResetSegments();
				this.labelIntervalRange.Text = this.GetIntervalRangeText();
			}
		}

		/// <summary>
		/// Subscribed as the interval-added/selection handler. It leaves lower/upper title mode and
		/// enables the editors only when an interval is selected. It loads that interval's size and
		/// title with both handlers detached, so loading does not write back.
		/// </summary>
		private void OnSelectedIntervalChanged(object sender, EventArgs e)
		{
			this.editingLowerTitle = false;
			this.editingUpperTitle = false;
			bool flag = this.intervalEditControl.GetNumericSelected() != null;
			this.timeSpanEditSize.Enabled = flag;
			this.textBoxGroupTitle.Enabled = flag;
			this.buttonDelete.Enabled = flag;
			this.timeSpanEditSize.ValueChanged -= new EventHandler(this.OnSizeValueChanged);
			this.textBoxGroupTitle.TextChanged -= new EventHandler(this.OnGroupTitleTextChanged);
			if (this.intervalEditControl.GetNumericSelected() != null)
			{
				this.timeSpanEditSize.Value = this.intervalEditControl.GetNumericSelected().Size;
				this.textBoxGroupTitle.Text = this.intervalEditControl.GetNumericSelected().Title;
				this.labelIntervalRange.Text = this.GetIntervalRangeText();
			}
			else
			{
				this.timeSpanEditSize.Value = default(TimeSpan);
				this.textBoxGroupTitle.Text = string.Empty;
				this.labelIntervalRange.Text = string.Empty;
			}
			this.timeSpanEditSize.ValueChanged += new EventHandler(this.OnSizeValueChanged);
			this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
		}

		/// <summary>
		/// Sums interval sizes from the origin's time of day up to the selected interval. With
		/// origin 08:00 and intervals of 1h and 30m, selecting the second gives "09:00:00 -
		/// 09:30:00". Sums pass 24h in TimeSpan format: 23:00 + 2h shows "1.01:00:00". If nothing
		/// matches, the start is the total of all sizes and the end stays 00:00:00.
		/// </summary>
		private string GetIntervalRangeText()
		{
			DataField.IntervalDefinition<System.TimeSpan> current = default(DataField.IntervalDefinition<System.TimeSpan>);
			TimeSpan timeSpan = this.intervalEditControl.GetNumericGrouping().Origin.TimeOfDay;
			TimeSpan timeSpan2 = default(TimeSpan);
			using (IEnumerator<DataField.IntervalDefinition<System.TimeSpan>> enumerator = this.intervalEditControl.GetNumericGrouping().Intervals.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					current = enumerator.Current;
					// Matches by reference, so the selection must be the same object as the one
					// held in Intervals.
					if (object.ReferenceEquals(current, this.intervalEditControl.GetNumericSelected()))
					{
						timeSpan2 = timeSpan + current.Size;
						break;
					}
					timeSpan += current.Size;
				}
			}
			return string.Format("{0} - {1}", timeSpan, timeSpan2);
		}

		private void OnDeleteButtonClick(object sender, EventArgs e)
		{
			this.intervalEditControl.DeleteSelectedInterval();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The placeholder label texts are replaced with resource strings by the GroupMembership
		/// setter. The size editor accepts values from zero up to just under one day.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelOrigin = new Label();
			this.labelGroupSize = new Label();
			this.textBoxGroupTitle = new TextBox();
			this.labelGroupTitle = new Label();
			this.dateTimePickerOrigin = new DateTimePicker();
			this.timeSpanEditSize = new TimeSpanEditUserControl();
			this.buttonDelete = new Button();
			this.labelIntervalRange = new Label();
			this.intervalEditControl = new IntervalEditControl<System.DateTime, System.TimeSpan>();
			this.SuspendLayout();
			this.labelOrigin.AutoSize = true;
			this.labelOrigin.Location = new Point(4, 11);
			this.labelOrigin.Name = "m_labelOrigin";
			this.labelOrigin.Size = new Size(35, 13);
			this.labelOrigin.TabIndex = 2;
			this.labelOrigin.Text = "label1";
			this.labelGroupSize.AutoSize = true;
			this.labelGroupSize.Location = new Point(4, 103);
			this.labelGroupSize.Name = "m_labelGroupSize";
			this.labelGroupSize.Size = new Size(35, 13);
			this.labelGroupSize.TabIndex = 3;
			this.labelGroupSize.Text = "label1";
			this.textBoxGroupTitle.Enabled = false;
			this.textBoxGroupTitle.Location = new Point(105, 75);
			this.textBoxGroupTitle.Name = "m_textBoxGroupTitle";
			this.textBoxGroupTitle.Size = new Size(160, 20);
			this.textBoxGroupTitle.TabIndex = 15;
			this.labelGroupTitle.AutoSize = true;
			this.labelGroupTitle.Location = new Point(4, 78);
			this.labelGroupTitle.Name = "m_labelGroupTitle";
			this.labelGroupTitle.Size = new Size(29, 13);
			this.labelGroupTitle.TabIndex = 9;
			this.labelGroupTitle.Text = "label";
			this.dateTimePickerOrigin.Format = DateTimePickerFormat.Time;
			this.dateTimePickerOrigin.Location = new Point(106, 7);
			this.dateTimePickerOrigin.Name = "m_dateTimePickerOrigin";
			this.dateTimePickerOrigin.Size = new Size(159, 20);
			this.dateTimePickerOrigin.TabIndex = 10;
			this.timeSpanEditSize.Enabled = false;
			this.timeSpanEditSize.Format = "h:m:s";
			this.timeSpanEditSize.Location = new Point(105, 99);
			this.timeSpanEditSize.MaxValue = System.TimeSpan.Parse("23:59:59.9999990");
			this.timeSpanEditSize.MinValue = System.TimeSpan.Parse("00:00:00");
			this.timeSpanEditSize.Name = "m_timeSpanEditUserControlSize";
			this.timeSpanEditSize.Size = new Size(160, 26);
			this.timeSpanEditSize.TabIndex = 16;
			this.timeSpanEditSize.Value = System.TimeSpan.Parse("00:00:00");
			this.intervalEditControl.SetNumericGrouping(null);
			this.intervalEditControl.Location = new Point(6, 30);
			this.intervalEditControl.Margin = new Padding(0);
			this.intervalEditControl.Name = "m_intervalEditUserControl";
			this.intervalEditControl.Size = new Size(259, 40);
			this.intervalEditControl.TabIndex = 11;
			this.buttonDelete.Location = new Point(104, 151);
			this.buttonDelete.Name = "m_buttonDelete";
			this.buttonDelete.Size = new Size(160, 23);
			this.buttonDelete.TabIndex = 22;
			this.buttonDelete.Text = "Delete interval";
			this.buttonDelete.UseVisualStyleBackColor = true;
			this.buttonDelete.Click += new EventHandler(this.OnDeleteButtonClick);
			this.labelIntervalRange.AutoSize = false;
			this.labelIntervalRange.Location = new Point(104, 131);
			this.labelIntervalRange.Name = "m_labelIntervalRange";
			this.labelIntervalRange.Size = new Size(160, 13);
			this.labelIntervalRange.TextAlign = ContentAlignment.MiddleCenter;
			this.labelIntervalRange.TabIndex = 23;
			this.Controls.Add(this.intervalEditControl);
			this.Controls.Add(this.labelIntervalRange);
			this.Controls.Add(this.timeSpanEditSize);
			this.Controls.Add(this.dateTimePickerOrigin);
			this.Controls.Add(this.textBoxGroupTitle);
			this.Controls.Add(this.labelGroupTitle);
			this.Controls.Add(this.labelOrigin);
			this.Controls.Add(this.labelGroupSize);
			this.Controls.Add(this.buttonDelete);
			this.Name = "DateTimeVariableSizeTimeIntervalGroupMembershipUserControl";
			this.Size = new Size(1166, 667);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}

	/// <summary>
	/// The checkboxes mirror the MergeMonths and MergeYears flags of a
	/// DateTimeDataField.WeekGroupMembership held by the base control.
	/// </summary>
	internal class WeekOfMonthGroupMembershipControl : GroupMembershipUserControl
	{
		private IContainer components;
		private CheckBox mergeMonthsCheckBox;
		private CheckBox mergeYearsCheckBox;

		public WeekOfMonthGroupMembershipControl()
			: base()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Casts the base membership on every read, so this works only after a WeekGroupMembership
		/// has been assigned.
		/// </summary>
		private DateTimeDataField.WeekGroupMembership WeekMembership
		{
			get
			{
				return ((DateTimeDataField.WeekGroupMembership) base.GroupMembership);
			}
		}

		private void OnMergeYearsCheckedChanged(object sender, EventArgs e)
		{
			// Setting Checked from the setter raises CheckedChanged. This check skips rewriting an
			// equal value into the membership.
			if (this.WeekMembership.MergeYears != this.mergeYearsCheckBox.Checked)
			{
				this.WeekMembership.MergeYears = this.mergeYearsCheckBox.Checked;
			}
		}

		private void OnMergeMonthsCheckedChanged(object sender, EventArgs e)
		{
			if (this.WeekMembership.MergeMonths != this.mergeMonthsCheckBox.Checked)
			{
				this.WeekMembership.MergeMonths = this.mergeMonthsCheckBox.Checked;
			}
		}

		public override DataField.IGroupMembership GroupMembership
		{
			get
			{
				return base.GroupMembership;
			}
			set
			{
				// The base is assigned first so that the CheckedChanged handlers raised below
				// compare against the new membership and find nothing to write.
				base.GroupMembership = value;
				DateTimeDataField.WeekGroupMembership membership = (DateTimeDataField.WeekGroupMembership) value;
				this.mergeYearsCheckBox.Checked = membership.MergeYears;
				this.mergeMonthsCheckBox.Checked = membership.MergeMonths;
				this.mergeYearsCheckBox.Text = Resources.UIMonthGroupingMergeYears;
				this.mergeMonthsCheckBox.Text = Resources.UIWeekGroupingMergeMonths;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// SetChildIndex(…, 0) puts both checkboxes in front of the base control's children in
		/// z-order; mergeMonths ends up frontmost.
		/// </summary>
		private void InitializeComponent()
		{
			this.mergeMonthsCheckBox = new CheckBox();
			this.mergeYearsCheckBox = new CheckBox();
			this.SuspendLayout();
			this.mergeMonthsCheckBox.AutoSize = true;
			this.mergeMonthsCheckBox.Location = new Point(106, 30);
			this.mergeMonthsCheckBox.Name = "m_mergeMonthsCheckBox";
			this.mergeMonthsCheckBox.Size = new Size(94, 17);
			this.mergeMonthsCheckBox.TabIndex = 3;
			this.mergeMonthsCheckBox.Text = "Merge Months";
			this.mergeMonthsCheckBox.UseVisualStyleBackColor = true;
			this.mergeMonthsCheckBox.CheckedChanged += new EventHandler(this.OnMergeMonthsCheckedChanged);
			this.mergeYearsCheckBox.AutoSize = true;
			this.mergeYearsCheckBox.Location = new Point(106, 53);
			this.mergeYearsCheckBox.Name = "m_mergeYearsCheckBox";
			this.mergeYearsCheckBox.Size = new Size(86, 17);
			this.mergeYearsCheckBox.TabIndex = 4;
			this.mergeYearsCheckBox.Text = "Merge Years";
			this.mergeYearsCheckBox.UseVisualStyleBackColor = true;
			this.mergeYearsCheckBox.CheckedChanged += new EventHandler(this.OnMergeYearsCheckedChanged);
			this.Controls.Add(this.mergeMonthsCheckBox);
			this.Controls.Add(this.mergeYearsCheckBox);
			this.Name = "DateTimeWeekOfMonthGroupMembershipUserControl";
			this.Size = new Size(1342, 598);
			this.Controls.SetChildIndex(this.mergeYearsCheckBox, 0);
			this.Controls.SetChildIndex(this.mergeMonthsCheckBox, 0);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
