/*
 * Edits the origin and size of a numeric fixed-size interval grouping through two up-down boxes.
 * Assigning GroupMembership stores the grouping in the base control, copies its values into the
 * boxes and attaches handlers. From then on, each box change is written straight back to that
 * grouping as a double. The size box shows as many decimal places as the grouping's numeric field
 * has precision.
 */
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
    internal class NumericFixedSizeIntervalGroupMembershipControl : GroupMembershipUserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label m_labelOrigin;
        private System.Windows.Forms.Label m_labelSize;
        private System.Windows.Forms.NumericUpDown m_numericUpDownOrigin;
        private System.Windows.Forms.NumericUpDown m_numericUpDownSize;

        public NumericFixedSizeIntervalGroupMembershipControl()
        {
            InitializeComponent();
        }

        public override DataField.IGroupMembership GroupMembership
        {
            get
            {
                return base.GroupMembership;
            }

            set
            {
                NumericDataField.FixedSizeIntervalGrouping gm;

                base.GroupMembership = value;

                // The base already holds value before this cast, so a grouping of another type is
                // stored first and then fails here with InvalidCastException.
                gm = (NumericDataField.FixedSizeIntervalGrouping)value;

                this.m_labelOrigin.Text = global::SysaVo.WinForms.Data.Resources.UIGroupingOrigin;
                // A double outside the decimal range throws OverflowException on the cast, and a
                // value outside the box's Minimum and Maximum throws ArgumentOutOfRangeException.
                this.m_numericUpDownOrigin.Value = (decimal)gm.Origin;
                // The handlers are detached before being added again, so only one of each is
                // attached. Each one writes to the current grouping.
                this.m_numericUpDownOrigin.ValueChanged -= m_numericUpDownOrigin_ValueChanged;
                this.m_numericUpDownOrigin.ValueChanged += m_numericUpDownOrigin_ValueChanged;

                this.m_labelSize.Text = global::SysaVo.WinForms.Data.Resources.UIGroupingSize;
                // Setting Value here can raise ValueChanged and write back to gm. The designer
                // minimum is the smallest positive decimal, so a fraction below one is shown.
                this.m_numericUpDownSize.Value = (decimal)gm.Size;
                this.m_numericUpDownSize.ValueChanged -= m_numericUpDownSize_ValueChanged;
                this.m_numericUpDownSize.ValueChanged += m_numericUpDownSize_ValueChanged;
                this.m_numericUpDownSize.DecimalPlaces = ((NumericDataField)gm.DataField).Precision;
            }
        }

        /// <summary>
        /// Casts GroupMembership afresh on each change, so the write always goes to the grouping
        /// most recently assigned.
        /// </summary>
        private void m_numericUpDownOrigin_ValueChanged(object sender, System.EventArgs e)
        {
            ((NumericDataField.FixedSizeIntervalGrouping)this.GroupMembership).Origin = (double)m_numericUpDownOrigin.Value;
        }

        private void m_numericUpDownSize_ValueChanged(object sender, System.EventArgs e)
        {
            ((NumericDataField.FixedSizeIntervalGrouping)this.GroupMembership).Size = (double)m_numericUpDownSize.Value;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the labels and up-down boxes with placeholder text; their real text and values
        /// are set later by the GroupMembership setter.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_labelOrigin = new System.Windows.Forms.Label();
            this.m_labelSize = new System.Windows.Forms.Label();
            this.m_numericUpDownOrigin = new System.Windows.Forms.NumericUpDown();
            this.m_numericUpDownSize = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownOrigin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownSize)).BeginInit();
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
            // m_numericUpDownOrigin
            // 
            this.m_numericUpDownOrigin.Location = new System.Drawing.Point(106, 31);
            this.m_numericUpDownOrigin.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.m_numericUpDownOrigin.Minimum = new decimal(new int[] { -1, -1, -1, -2147483648 });
            this.m_numericUpDownOrigin.Name = "m_numericUpDownOrigin";
            this.m_numericUpDownOrigin.Size = new System.Drawing.Size(160, 20);
            this.m_numericUpDownOrigin.TabIndex = 8;
            // 
            // m_numericUpDownSize
            // 
            this.m_numericUpDownSize.Location = new System.Drawing.Point(106, 62);
            this.m_numericUpDownSize.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
            this.m_numericUpDownSize.Minimum = new decimal(new int[] { 1, 0, 0, 1835008 });
            this.m_numericUpDownSize.Name = "m_numericUpDownSize";
            this.m_numericUpDownSize.Size = new System.Drawing.Size(160, 20);
            this.m_numericUpDownSize.TabIndex = 9;
            this.m_numericUpDownSize.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // NumericFixedSizeIntervalGroupMembershipControl
            // 
            this.Controls.Add(this.m_numericUpDownSize);
            this.Controls.Add(this.m_numericUpDownOrigin);
            this.Controls.Add(this.m_labelOrigin);
            this.Controls.Add(this.m_labelSize);
            this.Name = "NumericFixedSizeIntervalGroupMembershipUserControl";
            this.Size = new System.Drawing.Size(1281, 667);
            this.Controls.SetChildIndex(this.m_labelSize, 0);
            this.Controls.SetChildIndex(this.m_labelOrigin, 0);
            this.Controls.SetChildIndex(this.m_numericUpDownOrigin, 0);
            this.Controls.SetChildIndex(this.m_numericUpDownSize, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownOrigin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownSize)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
