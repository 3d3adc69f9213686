/*
 * Edits a fixed-size time-of-day interval grouping the same way the general interval control does.
 * The origin picker starts in Time format, and the size editor's designer limits run from one
 * millisecond to just under one day. Setting GroupMembership loads the base title row, fills the
 * picker and size editor from the grouping, and only then stores the grouping, so the ValueChanged
 * handlers write later edits back to Origin and Size.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
    internal class FixedSizeTimeIntervalMembershipControl: GroupMembershipUserControl
    {
        private IContainer components;
        private Label m_labelOrigin;
        private Label m_labelSize;
        private DateTimePicker m_dateTimePickerOrigin;
        private SysaVo.WinForms.Internal.UI.TimeSpanEditUserControl m_timeSpanEditUserControlSize;
        /// <summary>
        /// Write target of the picker and size handlers; while it is null, changes to those
        /// controls are ignored.
        /// </summary>
        private DateTimeDataField.FixedSizeTimeIntervalGrouping m_fixedSizeTimeIntervalGrouping;

        public FixedSizeTimeIntervalMembershipControl()
        {
            InitializeComponent();

            m_dateTimePickerOrigin.ValueChanged += (System.Object sender, System.EventArgs args) =>
            {
                if (m_fixedSizeTimeIntervalGrouping != null)
                    m_fixedSizeTimeIntervalGrouping.Origin = m_dateTimePickerOrigin.Value;
            };
            m_timeSpanEditUserControlSize.ValueChanged += (System.Object sender, System.EventArgs args) =>
            {
                if (m_fixedSizeTimeIntervalGrouping != null)
                    m_fixedSizeTimeIntervalGrouping.Size = m_timeSpanEditUserControlSize.Value;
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
                base.GroupMembership = value;
                // Cleared after the base setter, which touches only the title row, and before the
                // controls are filled, so filling them does not write values back.
                m_fixedSizeTimeIntervalGrouping = null;

                // Throws InvalidCastException for any other membership type.
                DateTimeDataField.FixedSizeTimeIntervalGrouping fixedSizeTimeIntervalGrouping = (DateTimeDataField.FixedSizeTimeIntervalGrouping) value;
                m_labelOrigin.Text = Resources.UIGroupingOrigin;
                // Origins at or below the picker's MinDate are shown as MinDate because the picker
                // rejects earlier values; the grouping keeps its own value.
                m_dateTimePickerOrigin.Value = (fixedSizeTimeIntervalGrouping.Origin > m_dateTimePickerOrigin.MinDate) ? fixedSizeTimeIntervalGrouping.Origin : m_dateTimePickerOrigin.MinDate;
                // Edits made here are written only to the grouping assigned last.

                m_labelSize.Text = Resources.UIGroupingSize;
                m_timeSpanEditUserControlSize.Value = fixedSizeTimeIntervalGrouping.Size;
                // Set last, so the handlers act only on edits made after loading finishes.
                m_fixedSizeTimeIntervalGrouping = fixedSizeTimeIntervalGrouping;

                if (!String.IsNullOrEmpty(fixedSizeTimeIntervalGrouping.DateTimeDisplayFormat))
                {
                    m_dateTimePickerOrigin.Format = DateTimePickerFormat.Custom;
                    m_dateTimePickerOrigin.CustomFormat = fixedSizeTimeIntervalGrouping.DateTimeDisplayFormat;

                    // With the two lines below, removes every '.', 'F' and 'f', so 'HH:mm:ss.ff'
                    // becomes 'HH:mm:ss'.
                    m_dateTimePickerOrigin.CustomFormat = m_dateTimePickerOrigin.CustomFormat.Replace(@".", @"");
                    m_dateTimePickerOrigin.CustomFormat = m_dateTimePickerOrigin.CustomFormat.Replace(@"F", @"");
                    m_dateTimePickerOrigin.CustomFormat = m_dateTimePickerOrigin.CustomFormat.Replace(@"f", @"");
                }

                // When the format is null or empty, the designer's size format stays.
                if (!String.IsNullOrEmpty(fixedSizeTimeIntervalGrouping.TimeSpanDisplayFormat))
                {
                    m_timeSpanEditUserControlSize.Format = fixedSizeTimeIntervalGrouping.TimeSpanDisplayFormat;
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
            this.m_dateTimePickerOrigin.CustomFormat = "";
            this.m_dateTimePickerOrigin.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.m_dateTimePickerOrigin.Location = new System.Drawing.Point(106, 30);
            this.m_dateTimePickerOrigin.Name = "m_dateTimePickerOrigin";
            this.m_dateTimePickerOrigin.Size = new System.Drawing.Size(160, 20);
            this.m_dateTimePickerOrigin.TabIndex = 10;
            // 
            // m_timeSpanEditUserControlSize
            // 
            this.m_timeSpanEditUserControlSize.Format = "h:m:s f \'ms\'";
            this.m_timeSpanEditUserControlSize.Location = new System.Drawing.Point(106, 56);
            this.m_timeSpanEditUserControlSize.MaxValue = System.TimeSpan.Parse("23:59:59.9999999");
            this.m_timeSpanEditUserControlSize.MinValue = System.TimeSpan.Parse("00:00:00.0010000");
            this.m_timeSpanEditUserControlSize.Name = "m_timeSpanEditUserControlSize";
            this.m_timeSpanEditUserControlSize.Size = new System.Drawing.Size(160, 26);
            this.m_timeSpanEditUserControlSize.TabIndex = 11;
            this.m_timeSpanEditUserControlSize.Value = System.TimeSpan.Parse("00:00:00.0010000");
            // 
            // FixedSizeTimeIntervalMembershipControl
            // 
            this.Controls.Add(this.m_timeSpanEditUserControlSize);
            this.Controls.Add(this.m_dateTimePickerOrigin);
            this.Controls.Add(this.m_labelOrigin);
            this.Controls.Add(this.m_labelSize);
            this.Name = "DateTimeFixedSizeTimeIntervalGroupMembershipUserControl";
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
