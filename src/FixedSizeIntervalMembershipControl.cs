/*
 * Edits a fixed-size interval grouping using an origin picker and a duration editor, which are
 * filled from the grouping when GroupMembership is set. After that, their ValueChanged handlers
 * write each edit straight back to the grouping. The title row comes from
 * GroupMembershipUserControl, whose setter runs first. While the controls are being loaded, the
 * stored grouping is cleared, so values written into them then are not echoed back; only changes
 * made after the setter returns reach the grouping.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
    internal class FixedSizeIntervalMembershipControl: GroupMembershipUserControl
    {
        private IContainer components;
        private Label m_labelOrigin;
        private Label m_labelSize;
        private DateTimePicker m_dateTimePickerOrigin;
        private SysaVo.WinForms.Internal.UI.TimeSpanEditUserControl m_timeSpanEditUserControlSize;
        /// <summary>
        /// Write target of the two ValueChanged handlers; when it is null, they do nothing, which
        /// is the case before any load and during a load.
        /// </summary>
        private DateTimeDataField.FixedSizeIntervalGrouping m_fixedSizeIntervalGrouping;

        public FixedSizeIntervalMembershipControl()
        {
            this.InitializeComponent();

            m_dateTimePickerOrigin.ValueChanged += (System.Object sender, System.EventArgs args) =>
            {
                if (m_fixedSizeIntervalGrouping != null)
                {
                    m_fixedSizeIntervalGrouping.Origin = m_dateTimePickerOrigin.Value;
                }
            };
            m_timeSpanEditUserControlSize.ValueChanged += (System.Object sender, System.EventArgs args) =>
            {
                if (m_fixedSizeIntervalGrouping != null)
                {
                    m_fixedSizeIntervalGrouping.Size = m_timeSpanEditUserControlSize.Value;
                }
            };
        }

        public override DataField.IGroupMembership GroupMembership
        {
            get
            {
                return base.GroupMembership;
            }
            set
            {
                // Cleared before anything else so the picker and size assignments below, which can
                // raise ValueChanged, are written neither to the previous grouping nor back into
                // the new one.
                m_fixedSizeIntervalGrouping = null;
                base.GroupMembership = value;

                // Direct cast, so any other membership type throws InvalidCastException here,
                // after the base setter has already loaded the title.
                DateTimeDataField.FixedSizeIntervalGrouping fixedSizeIntervalGrouping = (DateTimeDataField.FixedSizeIntervalGrouping) value;
                m_labelOrigin.Text = Resources.UIGroupingOrigin;
                // DateTimePicker rejects a Value below MinDate, so an origin at or below MinDate
                // is shown as MinDate. The grouping keeps its own Origin unless the user then
                // edits the picker.
                m_dateTimePickerOrigin.Value = (fixedSizeIntervalGrouping.Origin > m_dateTimePickerOrigin.MinDate) ? fixedSizeIntervalGrouping.Origin : m_dateTimePickerOrigin.MinDate;
                // The handlers subscribed once in the constructor send edits only to the grouping
                // assigned last.

                m_labelSize.Text = Resources.UIGroupingSize;
                m_timeSpanEditUserControlSize.Value = fixedSizeIntervalGrouping.Size;
                // Assigned only once both controls hold the grouping's values, so from here on
                // user edits reach the grouping.
                m_fixedSizeIntervalGrouping = fixedSizeIntervalGrouping;

                if (!String.IsNullOrEmpty(fixedSizeIntervalGrouping.DateTimeDisplayFormat))
                {
                    m_dateTimePickerOrigin.Format = DateTimePickerFormat.Custom;
                    m_dateTimePickerOrigin.CustomFormat = fixedSizeIntervalGrouping.DateTimeDisplayFormat;

                    // Together with the two lines below, strips every '.', 'F' and 'f' from the
                    // grouping's format, for example 'HH:mm:ss.fff' becomes 'HH:mm:ss'.
                    m_dateTimePickerOrigin.CustomFormat = m_dateTimePickerOrigin.CustomFormat.Replace(@".", @"");
                    m_dateTimePickerOrigin.CustomFormat = m_dateTimePickerOrigin.CustomFormat.Replace(@"F", @"");
                    m_dateTimePickerOrigin.CustomFormat = m_dateTimePickerOrigin.CustomFormat.Replace(@"f", @"");
                }

                // When the format is null or empty, the size editor keeps the format set in the
                // designer.
                if (!String.IsNullOrEmpty(fixedSizeIntervalGrouping.TimeSpanDisplayFormat))
                {
                    m_timeSpanEditUserControlSize.Format = fixedSizeIntervalGrouping.TimeSpanDisplayFormat;
                } // if
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelOrigin = new System.Windows.Forms.Label();
            this.m_labelSize = new System.Windows.Forms.Label();
            this.m_dateTimePickerOrigin = new System.Windows.Forms.DateTimePicker();
            this.m_timeSpanEditUserControlSize = new SysaVo.WinForms.Internal.UI.TimeSpanEditUserControl();
            this.SuspendLayout();
            // 
            // m_labelOrigin
            // 
            this.m_labelOrigin.AutoSize = true;
            this.m_labelOrigin.Location = new System.Drawing.Point(4, 33);
            this.m_labelOrigin.Name = "m_labelOrigin";
            this.m_labelOrigin.Size = new System.Drawing.Size(35, 13);
            this.m_labelOrigin.TabIndex = 2;
            this.m_labelOrigin.Text = "label1";
            // 
            // m_labelSize
            // 
            this.m_labelSize.AutoSize = true;
            this.m_labelSize.Location = new System.Drawing.Point(4, 62);
            this.m_labelSize.Name = "m_labelSize";
            this.m_labelSize.Size = new System.Drawing.Size(35, 13);
            this.m_labelSize.TabIndex = 3;
            this.m_labelSize.Text = "label1";
            // 
            // m_dateTimePickerOrigin
            // 
            this.m_dateTimePickerOrigin.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.m_dateTimePickerOrigin.Location = new System.Drawing.Point(106, 30);
            this.m_dateTimePickerOrigin.Name = "m_dateTimePickerOrigin";
            this.m_dateTimePickerOrigin.Size = new System.Drawing.Size(160, 20);
            this.m_dateTimePickerOrigin.TabIndex = 10;
            // 
            // m_timeSpanEditUserControlSize
            // 
            this.m_timeSpanEditUserControlSize.Format = "d 'days' h:m:s f 'ms'";
            this.m_timeSpanEditUserControlSize.Location = new System.Drawing.Point(106, 56);
            this.m_timeSpanEditUserControlSize.MaxValue = System.TimeSpan.Parse("10675199.02:48:05.4775807");
            this.m_timeSpanEditUserControlSize.MinValue = System.TimeSpan.Parse("00:00:00.0010000");
            this.m_timeSpanEditUserControlSize.Name = "m_timeSpanEditUserControlSize";
            this.m_timeSpanEditUserControlSize.Size = new System.Drawing.Size(160, 26);
            this.m_timeSpanEditUserControlSize.TabIndex = 11;
            this.m_timeSpanEditUserControlSize.Value = System.TimeSpan.Parse("00:00:00.0010000");
            // 
            // FixedSizeIntervalMembershipControl
            // 
            this.Controls.Add(this.m_timeSpanEditUserControlSize);
            this.Controls.Add(this.m_dateTimePickerOrigin);
            this.Controls.Add(this.m_labelOrigin);
            this.Controls.Add(this.m_labelSize);
            this.Name = "DateTimeFixedSizeIntervalGroupMembershipUserControl";
            this.Size = new System.Drawing.Size(1342, 598);
            this.Controls.SetChildIndex(this.m_labelSize, 0);
            this.Controls.SetChildIndex(this.m_labelOrigin, 0);
            this.Controls.SetChildIndex(this.m_dateTimePickerOrigin, 0);
            this.Controls.SetChildIndex(this.m_timeSpanEditUserControlSize, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
