/*
 * A WinForms panel for editing a date-time grouping whose intervals have different sizes. It has
 * an origin picker, an interval strip, a title box, a size editor, a delete button and a label
 * showing the selected interval's range. SetGroupMembership stores the membership, casts it to the
 * date-time grouping and subscribes the handlers. The two selection flags and the strip's selected
 * interval decide where title edits are written. Handlers that load values into the editors first
 * detach their own change events, so those values are not written back to the grouping.
 */
using SysaVo.WinForms.Internal.UI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
  internal class DateTimeIntervalGroupMembershipControl : UserControl
  {
    private DataField.IGroupMembership groupMembership;
    /// <summary>
    /// At most one of these two flags is true. A lower or upper group click sets one of them, and
    /// OnIntervalChanged clears both. They send title edits to LowerGroupTitle or UpperGroupTitle
    /// instead of an interval.
    /// </summary>
    private bool lowerGroupSelected;
    private bool upperGroupSelected;
    private IContainer components;
    private Label labelOrigin;
    private Label labelGroupSize;
    private TextBox textBoxGroupTitle;
    private Label labelGroupTitle;
    private DateTimePicker dateTimePickerOrigin;
    private TimeSpanEditUserControl timeSpanEditSize;
    private Button buttonDelete;
    private Label labelIntervalRange;
    private IntervalEditControl<DateTime, TimeSpan> intervalEditControl;

    public DateTimeIntervalGroupMembershipControl()
    {
      this.InitializeComponent();
      this.AutoSize = true;
      this.Dock = DockStyle.Fill;
    }

    public DataField.IGroupMembership GetGroupMembership()
    {
      return this.groupMembership;
    }

    /// <summary>
    /// The membership is stored before the cast, so a membership of another type is kept in the
    /// field even though the cast throws. The origin, size and title handlers are added after the
    /// editors get their first values, so that setup does not write to the grouping.
    /// </summary>
    public void SetGroupMembership(DataField.IGroupMembership membership)
    {
      OriginSynchronizer synchronizer = new OriginSynchronizer();
      synchronizer.owner = this;
      this.groupMembership = membership;
      synchronizer.grouping = (DateTimeDataField.VariableSizeIntervalGrouping) membership;
      this.intervalEditControl.SubscribeIntervalAdded(new EventHandler(this.OnIntervalChanged));
      this.intervalEditControl.SubscribeUpperGroupClicked(new EventHandler(this.OnUpperGroupClicked));
      this.intervalEditControl.SubscribeLowerGroupClicked(new EventHandler(this.OnLowerGroupClicked));
      this.intervalEditControl.SetNumericGrouping(synchronizer.grouping);
      this.labelOrigin.Text = Resources.UIGroupingOrigin;
      this.labelGroupTitle.Text = Resources.UIGroupingGroupTitle;
      this.labelGroupSize.Text = Resources.UIGroupingSize;
      // The origin is clamped to the picker's MinDate because DateTimePicker rejects values below
      // it.
      this.dateTimePickerOrigin.Value = synchronizer.grouping.Origin > this.dateTimePickerOrigin.MinDate ? synchronizer.grouping.Origin : this.dateTimePickerOrigin.MinDate;
      this.dateTimePickerOrigin.ValueChanged += new EventHandler(synchronizer.OnOriginChanged);
      this.timeSpanEditSize.ValueChanged += new EventHandler(this.OnSizeValueChanged);
      this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
      if (!string.IsNullOrEmpty(synchronizer.grouping.DateTimeDisplayFormat))
      {
        this.dateTimePickerOrigin.Format = DateTimePickerFormat.Custom;
        this.dateTimePickerOrigin.CustomFormat = synchronizer.grouping.DateTimeDisplayFormat;
        // Every '.', 'F' and 'f' is removed from the grouping's format, which drops fractional
        // seconds. For example, "HH:mm:ss.fff" becomes "HH:mm:ss". A '.' used for another purpose
        // is removed too.
        this.dateTimePickerOrigin.CustomFormat = this.dateTimePickerOrigin.CustomFormat.Replace(".", "");
        this.dateTimePickerOrigin.CustomFormat = this.dateTimePickerOrigin.CustomFormat.Replace("F", "");
        this.dateTimePickerOrigin.CustomFormat = this.dateTimePickerOrigin.CustomFormat.Replace("f", "");
      }
      if (!string.IsNullOrEmpty(synchronizer.grouping.TimeSpanDisplayFormat))
        this.timeSpanEditSize.Format = synchronizer.grouping.TimeSpanDisplayFormat;
      // In FirstRecord mode the range label is taken out of Controls. Handlers still set its text,
      // but it is not shown.
      if (synchronizer.grouping.OriginMode == IntervalOriginMode.FirstRecord)
        this.Controls.Remove(this.labelIntervalRange);
    }

    /// <summary>
    /// When a fixed end group is selected, only its title can be edited, so the size editor and the
    /// delete button are turned off. The title handler is detached while the stored title is
    /// loaded, so loading it does not count as an edit.
    /// </summary>
    private void OnLowerGroupClicked(object sender, EventArgs e)
    {
      this.labelIntervalRange.Text = string.Empty;
      this.upperGroupSelected = false;
      this.lowerGroupSelected = true;
      this.textBoxGroupTitle.Enabled = true;
      this.timeSpanEditSize.Enabled = false;
      this.buttonDelete.Enabled = false;
      this.textBoxGroupTitle.TextChanged -= new EventHandler(this.OnGroupTitleTextChanged);
      this.textBoxGroupTitle.Text = ((DateTimeDataField.VariableSizeIntervalGrouping) this.groupMembership).LowerGroupTitle;
      this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
    }

    private void OnUpperGroupClicked(object sender, EventArgs e)
    {
      this.labelIntervalRange.Text = string.Empty;
      this.upperGroupSelected = true;
      this.lowerGroupSelected = false;
      this.textBoxGroupTitle.Enabled = true;
      this.timeSpanEditSize.Enabled = false;
      this.buttonDelete.Enabled = false;
      this.textBoxGroupTitle.TextChanged -= new EventHandler(this.OnGroupTitleTextChanged);
      this.textBoxGroupTitle.Text = ((DateTimeDataField.VariableSizeIntervalGrouping) this.groupMembership).UpperGroupTitle;
      this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
    }

    /// <summary>
    /// The checks run in order: upper group, then lower group, then the selected interval. With
    /// nothing selected, the typed text is ignored.
    /// </summary>
    private void OnGroupTitleTextChanged(object sender, EventArgs e)
    {
      DateTimeDataField.VariableSizeIntervalGrouping sizeIntervalGrouping = (DateTimeDataField.VariableSizeIntervalGrouping) this.groupMembership;
      if (this.upperGroupSelected)
      {
        sizeIntervalGrouping.UpperGroupTitle = this.textBoxGroupTitle.Text;
      }
      else if (this.lowerGroupSelected)
      {
        sizeIntervalGrouping.LowerGroupTitle = this.textBoxGroupTitle.Text;
      }
      else if (this.intervalEditControl.GetNumericSelected() != null)
      {
        this.intervalEditControl.GetNumericSelected().Title = this.textBoxGroupTitle.Text;
        this.intervalEditControl.ResetSegments();
      }
    }

    /// <summary>
    /// With no interval selected, a size change is ignored. Otherwise the new size changes where
    /// later intervals start, so the range label is computed again.
    /// </summary>
    private void OnSizeValueChanged(object sender, EventArgs e)
    {
      if (this.intervalEditControl.GetNumericSelected() == null)
        return;
      this.intervalEditControl.GetNumericSelected().Size = this.timeSpanEditSize.Value;
      this.intervalEditControl.ResetSegments();
      this.labelIntervalRange.Text = this.FormatIntervalRange();
    }

    /// <summary>
    /// This runs on the strip's IntervalAdded event and clears the end-group selection. Editors are
    /// turned on only while an interval is selected. With no selection they are reset to a zero
    /// size and an empty title.
    /// </summary>
    private void OnIntervalChanged(object sender, EventArgs e)
    {
      this.lowerGroupSelected = false;
      this.upperGroupSelected = false;
      bool hasValue = this.intervalEditControl.GetNumericSelected() != null;
      this.timeSpanEditSize.Enabled = hasValue;
      this.textBoxGroupTitle.Enabled = hasValue;
      this.buttonDelete.Enabled = hasValue;
      this.timeSpanEditSize.ValueChanged -= new EventHandler(this.OnSizeValueChanged);
      this.textBoxGroupTitle.TextChanged -= new EventHandler(this.OnGroupTitleTextChanged);
      if (hasValue)
      {
        this.timeSpanEditSize.Value = this.intervalEditControl.GetNumericSelected().Size;
        this.textBoxGroupTitle.Text = this.intervalEditControl.GetNumericSelected().Title;
        this.labelIntervalRange.Text = this.FormatIntervalRange();
      }
      else
      {
        this.timeSpanEditSize.Value = new TimeSpan();
        this.textBoxGroupTitle.Text = string.Empty;
        this.labelIntervalRange.Text = string.Empty;
      }
      this.timeSpanEditSize.ValueChanged += new EventHandler(this.OnSizeValueChanged);
      this.textBoxGroupTitle.TextChanged += new EventHandler(this.OnGroupTitleTextChanged);
    }

    /// <summary>
    /// The selected interval's start is found by adding the sizes of the intervals before it to
    /// Origin. Intervals are matched by reference. For example, with origin 08:00, sizes 1h and 2h,
    /// and the second interval selected, the result is "09:00 - 11:00". If no interval matches, the
    /// start is the origin plus all sizes and the end is a default DateTime.
    /// </summary>
    private string FormatIntervalRange()
    {
      DateTime time1 = this.intervalEditControl.GetNumericGrouping().Origin;
      DateTime time2 = new DateTime();
      foreach (DataField.IntervalDefinition<TimeSpan> intervalDefinition in this.intervalEditControl.GetNumericGrouping().Intervals)
      {
        if ((object) intervalDefinition == (object) this.intervalEditControl.GetNumericSelected())
        {
          time2 = time1 + intervalDefinition.Size;
          break;
        }
        time1 += intervalDefinition.Size;
      }
      return string.Format("{0} - {1}", (object) this.intervalEditControl.GetNumericGrouping().DataField.FormatValue((object) time1), (object) this.intervalEditControl.GetNumericGrouping().DataField.FormatValue((object) time2));
    }

    private void OnDeleteClick(object sender, EventArgs e)
    {
      this.intervalEditControl.DeleteSelectedInterval();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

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
      this.intervalEditControl = new IntervalEditControl<DateTime, TimeSpan>();
      this.SuspendLayout();
      this.labelOrigin.AutoSize = true;
      this.labelOrigin.Location = new Point(4, 11);
      this.labelOrigin.Name = "m_labelOrigin";
      this.labelOrigin.Size = new Size(35, 13);
      this.labelOrigin.TabIndex = 2;
      this.labelOrigin.Text = "label1";
      this.labelGroupSize.AutoSize = true;
      this.labelGroupSize.Location = new Point(3, 105);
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
      this.labelGroupTitle.Location = new Point(3, 78);
      this.labelGroupTitle.Name = "m_labelGroupTitle";
      this.labelGroupTitle.Size = new Size(29, 13);
      this.labelGroupTitle.TabIndex = 9;
      this.labelGroupTitle.Text = "label";
      this.dateTimePickerOrigin.Format = DateTimePickerFormat.Short;
      this.dateTimePickerOrigin.Location = new Point(106, 7);
      this.dateTimePickerOrigin.Name = "m_dateTimePickerOrigin";
      this.dateTimePickerOrigin.Size = new Size(159, 20);
      this.dateTimePickerOrigin.TabIndex = 10;
      this.timeSpanEditSize.Enabled = false;
      this.timeSpanEditSize.Location = new Point(104, 99);
      this.timeSpanEditSize.MaxValue = TimeSpan.Parse("10675199.02:48:05.4775807");
      this.timeSpanEditSize.MinValue = TimeSpan.Parse("00:00:00");
      this.timeSpanEditSize.Name = "m_timeSpanEditUserControlSize";
      this.timeSpanEditSize.Size = new Size(160, 26);
      this.timeSpanEditSize.TabIndex = 16;
      this.timeSpanEditSize.Value = TimeSpan.Parse("00:00:00");
      this.buttonDelete.Location = new Point(104, 151);
      this.buttonDelete.Name = "m_buttonDelete";
      this.buttonDelete.Size = new Size(160, 23);
      this.buttonDelete.TabIndex = 22;
      this.buttonDelete.Text = "Delete interval";
      this.buttonDelete.UseVisualStyleBackColor = true;
      this.buttonDelete.Click += new EventHandler(this.OnDeleteClick);
      this.labelIntervalRange.AutoSize = false;
      this.labelIntervalRange.Location = new Point(6, 131);
      this.labelIntervalRange.Name = "m_labelIntervalRange";
      this.labelIntervalRange.Size = new Size(259, 13);
      this.labelIntervalRange.TextAlign = ContentAlignment.MiddleCenter;
      this.labelIntervalRange.TabIndex = 23;
      this.intervalEditControl.SetNumericGrouping((DataField.VariableSizeIntervalGrouping<DateTime, TimeSpan>) null);
      this.intervalEditControl.Location = new Point(6, 30);
      this.intervalEditControl.Margin = new Padding(0);
      this.intervalEditControl.Name = "m_intervalEditUserControl";
      this.intervalEditControl.Size = new Size(259, 40);
      this.intervalEditControl.TabIndex = 11;
      this.Controls.Add(this.labelIntervalRange);
      this.Controls.Add(this.timeSpanEditSize);
      this.Controls.Add(this.dateTimePickerOrigin);
      this.Controls.Add(this.textBoxGroupTitle);
      this.Controls.Add(this.labelGroupTitle);
      this.Controls.Add(this.labelOrigin);
      this.Controls.Add(this.labelGroupSize);
      this.Controls.Add(this.intervalEditControl);
      this.Controls.Add(this.buttonDelete);
      this.Name = "DateTimeVariableSizeIntervalGroupMembershipUserControl";
      this.Size = new Size(1166, 667);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Carries the grouping and its owner control so that the picker's ValueChanged handler can
    /// copy the picked date into the grouping's Origin. Each SetGroupMembership call creates a new
    /// instance of it.
    /// </summary>
    private sealed class OriginSynchronizer
    {
      public DateTimeDataField.VariableSizeIntervalGrouping grouping;
      public DateTimeIntervalGroupMembershipControl owner;

      public void OnOriginChanged(object sender, EventArgs e)
      {
        this.grouping.Origin = this.owner.dateTimePickerOrigin.Value;
      }
    }
  }
}
