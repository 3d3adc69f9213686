/*
 * Edits a month grouping's MergeYears flag through a check box placed below the inherited title
 * row. The setter fills the check box after the base setter has stored the membership. The box's
 * CheckedChanged handler writes the flag back only when it differs from the stored value.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace SysaVo.WinForms.Data
{
    internal class MonthMembershipControl: GroupMembershipUserControl
    {
        public MonthMembershipControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        private CheckBox m_mergeYearsCheckBox;

        void MergeYears_Changed(Object sender, EventArgs args)
        {
            // MonthMembership reads base.GroupMembership, so a membership must be assigned before
            // the box changes; when the setter loads the box, the values already match and nothing
            // is written.
            if (MonthMembership.MergeYears != m_mergeYearsCheckBox.Checked)
            {
                MonthMembership.MergeYears = m_mergeYearsCheckBox.Checked;
            }
        }

        private DateTimeDataField.MonthGroupMembership MonthMembership
        {
            get
            {
                return (DateTimeDataField.MonthGroupMembership) base.GroupMembership;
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
                // Must come before the Checked assignment, which can raise CheckedChanged, whose
                // handler reads the stored membership.
                base.GroupMembership = value;

                // Direct cast, so another membership type throws InvalidCastException.
                DateTimeDataField.MonthGroupMembership memberhsipMonth = (DateTimeDataField.MonthGroupMembership) value;

                m_mergeYearsCheckBox.Checked = memberhsipMonth.MergeYears;
                m_mergeYearsCheckBox.Text = Resources.UIMonthGroupingMergeYears;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                } // if
            } // if

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_mergeYearsCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_mergeYearsCheckBox
            // 
            this.m_mergeYearsCheckBox.AutoSize = true;
            this.m_mergeYearsCheckBox.Location = new System.Drawing.Point(106, 30);
            this.m_mergeYearsCheckBox.Name = "m_mergeYearsCheckBox";
            this.m_mergeYearsCheckBox.Size = new System.Drawing.Size(86, 17);
            this.m_mergeYearsCheckBox.TabIndex = 3;
            this.m_mergeYearsCheckBox.Text = "Merge Years";
            this.m_mergeYearsCheckBox.UseVisualStyleBackColor = true;
            this.m_mergeYearsCheckBox.CheckedChanged += new System.EventHandler(this.MergeYears_Changed);
            // 
            // MonthMembershipControl
            // 
            this.Controls.Add(this.m_mergeYearsCheckBox);
            this.Name = "DateTimeMonthGroupMembershipUserControl";
            this.Size = new System.Drawing.Size(1342, 598);
            this.Controls.SetChildIndex(this.m_mergeYearsCheckBox, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
