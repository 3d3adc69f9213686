/*
 * Edits a time-span variable size interval grouping: its origin, and the title, size and
 * start-to-stop range of whichever interval or outer group is picked in the embedded interval
 * editor. Assigning GroupMembership hands the grouping to the interval editor and subscribes to
 * its selection events. Those handlers refill the size editor, title box and range label and
 * switch which of them are enabled. Two flags record whether the lower or upper group is picked,
 * and the title handler uses them to decide whether an edit goes to a group title or to the
 * selected interval. Handlers are detached while fields are refilled, so loading values does not
 * write them back.
 */
using System;
using System.Windows.Forms;

using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Specialization of the Group Membership User Control for the TIME_SPAN variable size interval type.
	/// </summary>
	internal partial class VariableSizeIntervalMembershipControl : UserControl
	{
		#region - Constructor -
		/// <summary>
		/// Create a VariableSizeIntervalMembershipControl object.
		/// </summary>
		public VariableSizeIntervalMembershipControl()
		{
			InitializeComponent();
            AutoSize = true;
            // Set after InitializeComponent, so the control fills its parent instead of keeping
            // the designer size.
            Dock = DockStyle.Fill;
        }
		#endregion 
		#region - Hidden Public Properties -
		#region GroupMembership
		/// <summary>
		/// Gets or sets the group membership associated with the user control.  Setting it changes its GUI.
		/// </summary>
		public DataField.IGroupMembership GroupMembership
		{
			get { return m_groupMembership; }
			set
			{
				this.m_groupMembership = value;
				// By the time this cast runs, the field already holds the value; a grouping of
				// another type throws InvalidCastException.
				TimeSpanDataField.VariableSizeIntervalGrouping variableSizeIntervalGrouping = (TimeSpanDataField.VariableSizeIntervalGrouping)value;
				m_intervalEditUserControl.SubscribeIntervalAdded(new EventHandler(IntervalEditUserControlSelectedIntervalListChanged));
				m_intervalEditUserControl.SubscribeUpperGroupClicked(new EventHandler(IntervalEditUserControlSelectUpperGroup));
				m_intervalEditUserControl.SubscribeLowerGroupClicked(new EventHandler(IntervalEditUserControlSelectLowerGroup));
				// The interval editor works on the generic base type of the grouping, with
				// TimeSpan for both type arguments.
				m_intervalEditUserControl.SetNumericGrouping((DataField.VariableSizeIntervalGrouping<TimeSpan, TimeSpan>)variableSizeIntervalGrouping);

				m_labelOrigin.Text = Resources.UIGroupingOrigin;
				m_labelGroupTitle.Text = Resources.UIGroupingGroupTitle;
				m_labelGroupSize.Text = Resources.UIGroupingSize;

				m_timeSpanEditUserControlOrigin.Value = variableSizeIntervalGrouping.Origin;
				m_timeSpanEditUserControlOrigin.ValueChanged += delegate(object sender, EventArgs e)
				{
					// Handlers from an earlier assignment see a different GroupMembership and
					// return, so only the current grouping receives origin edits.
					if (!Object.ReferenceEquals(GroupMembership, variableSizeIntervalGrouping)) return;
					variableSizeIntervalGrouping.Origin = m_timeSpanEditUserControlOrigin.Value;
				};
				m_timeSpanEditUserControlSize.ValueChanged += new EventHandler(TimeSpanEditUserControlSelectedSizeChanged);
				m_textBoxGroupTitle.TextChanged += new EventHandler(IntervalVariableSizeGroupTitleChanged);
				if (string.IsNullOrEmpty(variableSizeIntervalGrouping.DisplayFormat) == false)
				{
					m_timeSpanEditUserControlOrigin.Format = variableSizeIntervalGrouping.DisplayFormat;
					m_timeSpanEditUserControlSize.Format = variableSizeIntervalGrouping.DisplayFormat;
				}
				// In FirstRecord origin mode the range label is taken off the control; handlers
				// still set its text, but it is not shown.
				if (variableSizeIntervalGrouping.OriginMode == IntervalOriginMode.FirstRecord)
				{
					Controls.Remove(m_intervalRange);
				}
			}
		}
		#endregion
		#endregion
		#region - Event Handlers -
		#region TimeSpanEditUserControlSelectedSizeChanged
		/// <summary>
		/// Event handler for when the selected timespan changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void TimeSpanEditUserControlSelectedSizeChanged(object sender, EventArgs e)
		{
			// With no interval selected, size edits are ignored. Otherwise the new size is stored,
			// the interval editor's segments are reset, and the range text is recomputed because
			// the stop value moves.
			if (m_intervalEditUserControl.GetNumericSelected() != null)
			{
                m_intervalEditUserControl.GetNumericSelected().Size = m_timeSpanEditUserControlSize.Value;
                m_intervalEditUserControl.ResetSegments();
                m_intervalRange.Text = GetIntervalRange();
			}
		}
        #endregion
        #region IntervalEditUserControlSelectedIntervalListChanged
        /// <summary>
        /// Event handler for when the selected interval changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IntervalEditUserControlSelectedIntervalListChanged(object sender, EventArgs e)
        {
            m_lowerGroupSelected = false;
            m_upperGroupSelected = false;
            // Picking the lower or upper group goes through other handlers, so both flags are
            // cleared here and the editors follow whether a regular interval is selected.
            bool enabled = (m_intervalEditUserControl.GetNumericSelected() != null);
            m_timeSpanEditUserControlSize.Enabled = enabled;
            m_textBoxGroupTitle.Enabled = enabled;
            m_buttonDelete.Enabled = enabled;

            // Removing with a new delegate works because delegates to the same method on the same
            // instance compare equal; detaching keeps the assignments below from writing the shown
            // size and title back into the interval.
            m_timeSpanEditUserControlSize.ValueChanged -= new EventHandler(TimeSpanEditUserControlSelectedSizeChanged);
            m_textBoxGroupTitle.TextChanged -= new EventHandler(IntervalVariableSizeGroupTitleChanged);
            if (enabled == false)
            {
                // With nothing selected, the size shows zero and the title and range are blank.
                m_timeSpanEditUserControlSize.Value = new TimeSpan();
                m_textBoxGroupTitle.Text = String.Empty;
                m_intervalRange.Text = String.Empty;
            }
            else
            {
                m_timeSpanEditUserControlSize.Value = m_intervalEditUserControl.GetNumericSelected().Size;
                m_textBoxGroupTitle.Text = m_intervalEditUserControl.GetNumericSelected().Title;
                m_intervalRange.Text = GetIntervalRange();
            }
            // Re-attached in every case, so later user edits reach the interval again.
            m_timeSpanEditUserControlSize.ValueChanged += new EventHandler(TimeSpanEditUserControlSelectedSizeChanged);
            m_textBoxGroupTitle.TextChanged += new EventHandler(IntervalVariableSizeGroupTitleChanged);
        }
		#endregion
        #region IntervalEditUserControlSelectDateTime
        /// <summary>
        /// Event handler for when the selected group is set to the lower group.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IntervalEditUserControlSelectLowerGroup(object sender, EventArgs e)
        {
            m_intervalRange.Text = String.Empty;

            // The title box now edits LowerGroupTitle, while size and delete are disabled because
            // both act only on the selected interval.
            m_lowerGroupSelected = true;
            m_upperGroupSelected = false;
            m_textBoxGroupTitle.Enabled = true;
            m_timeSpanEditUserControlSize.Enabled = false;
            m_buttonDelete.Enabled = false;

            TimeSpanDataField.VariableSizeIntervalGrouping variableSizeIntervalGrouping = (TimeSpanDataField.VariableSizeIntervalGrouping)m_groupMembership;
            // Detached while the stored title is loaded, so loading it does not trigger a write.
            m_textBoxGroupTitle.TextChanged -= new EventHandler(IntervalVariableSizeGroupTitleChanged);
            m_textBoxGroupTitle.Text = variableSizeIntervalGrouping.LowerGroupTitle;
            m_textBoxGroupTitle.TextChanged += new EventHandler(IntervalVariableSizeGroupTitleChanged);
        }
        #endregion
        #region IntervalEditUserControlSelectUpperGroup
        /// <summary>
        /// Event handler for when the selected group is set to the upper group.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IntervalEditUserControlSelectUpperGroup(object sender, EventArgs e)
        {
            m_intervalRange.Text = String.Empty;

            // Mirrors the lower group handler, for the upper group title.
            m_lowerGroupSelected = false;
            m_upperGroupSelected = true;
            m_textBoxGroupTitle.Enabled = true;
            m_timeSpanEditUserControlSize.Enabled = false;
            m_buttonDelete.Enabled = false;

            TimeSpanDataField.VariableSizeIntervalGrouping variableSizeIntervalGrouping = (TimeSpanDataField.VariableSizeIntervalGrouping)m_groupMembership;
            m_textBoxGroupTitle.TextChanged -= new EventHandler(IntervalVariableSizeGroupTitleChanged);
            m_textBoxGroupTitle.Text = variableSizeIntervalGrouping.UpperGroupTitle;
            m_textBoxGroupTitle.TextChanged += new EventHandler(IntervalVariableSizeGroupTitleChanged);
        }
        #endregion
        #region IntervalVariableSizeGroupTitleChanged
        /// <summary>
        /// Event handler for when the group title text changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void IntervalVariableSizeGroupTitleChanged(object sender, EventArgs e)
        {
            TimeSpanDataField.VariableSizeIntervalGrouping variableSizeIntervalGrouping = (TimeSpanDataField.VariableSizeIntervalGrouping)m_groupMembership;
            // Upper group wins over lower, and the selected interval is edited only when neither
            // flag is set; with nothing selected the text is dropped.
            if (m_upperGroupSelected == true)
            {
                variableSizeIntervalGrouping.UpperGroupTitle = m_textBoxGroupTitle.Text;
            }
            else if (m_lowerGroupSelected == true)
            {
                variableSizeIntervalGrouping.LowerGroupTitle = m_textBoxGroupTitle.Text;
            }
            else if (m_intervalEditUserControl.GetNumericSelected() != null)
            {
                m_intervalEditUserControl.GetNumericSelected().Title = m_textBoxGroupTitle.Text;
                m_intervalEditUserControl.ResetSegments();
            }
        }
        #endregion
        #region DeleteSelectedInterval
        /// <summary>
        /// Event handler for when the delete interval button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void DeleteSelectedInterval(object sender, EventArgs e)
        {
            // Deletion is left to the interval editor; the button is disabled unless a regular
            // interval is selected.
            m_intervalEditUserControl.DeleteSelectedInterval();
        }
        #endregion
		#region GetIntervalRange
		/// <summary>
		/// Gets the string representation of the selected interval's range.
		/// </summary>
		/// <returns></returns>
		string GetIntervalRange()
		{
			// Start is the origin plus the sizes of every interval before the selected one.
			// Example: origin 1:00:00 and sizes 0:30:00, 0:15:00, 0:45:00 with the second selected
			// give 1:30:00 - 1:45:00.
			TimeSpan startTime = m_intervalEditUserControl.GetNumericGrouping().Origin;
			TimeSpan stopTime = default(TimeSpan);
            foreach (DataField.IntervalDefinition<TimeSpan> intervalDefinition in m_intervalEditUserControl.GetNumericGrouping().Intervals)
			{
				// Compared by reference, so an equal but distinct interval does not match; if none
				// matches, the stop stays zero.
				if ((object)intervalDefinition == (object)m_intervalEditUserControl.GetNumericSelected())
				{
					stopTime = startTime + intervalDefinition.Size;
					break;
				}
				else
				{
					startTime += intervalDefinition.Size;
				}
			}
			// Both ends are formatted through the grouping's data field.
			return String.Format("{0} - {1}", m_intervalEditUserControl.GetNumericGrouping().DataField.FormatValue(startTime), m_intervalEditUserControl.GetNumericGrouping().DataField.FormatValue(stopTime));
		}
		#endregion
		#endregion
		#region - Private Variables -
		private DataField.IGroupMembership m_groupMembership;
		/// <summary>
		/// At most one of these flags is true: each group handler sets one and clears the other,
		/// and a change of interval selection clears both.
		/// </summary>
		private bool m_lowerGroupSelected;
		private bool m_upperGroupSelected;
		#endregion
	}
}
