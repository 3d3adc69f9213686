/*
 * Base for the grouping editors: it shows the membership's title in a macro editor and writes
 * edits back to Title once the text has been unchanged for one second. Each text change restarts a
 * Windows Forms timer whose Tick calls ApplyGroupMembership. The shown subclasses override
 * GroupMembership and call this setter before loading their own controls.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data
{
    public class GroupMembershipUserControl: UserControl
    {
        /// <summary>
        /// Debounce delay in milliseconds between the last title change and the write.
        /// </summary>
        private const int timerInterval = 1000;

        DataField.IGroupMembership _groupMembership;

        private Timer m_timer;
        private IContainer components;
        private Label m_labelTitle;
        private MacroEditUserControl m_macroEditUserControlTitle;

        public GroupMembershipUserControl()
        {
            InitializeComponent();

            this.AutoSize = true;
            this.Dock = DockStyle.Fill;

            m_timer = new Timer();
            m_timer.Interval = timerInterval;
            m_timer.Tick += new EventHandler(ApplyGroupMembership);
        }

        public virtual DataField.IGroupMembership GroupMembership
        {
            get
            {
                return _groupMembership;
            }
            set
            {
                // A null value throws on the Title read below.
                _groupMembership = value;

                m_labelTitle.Text = Resources.UIGroupingTitle;
                // Detaching first keeps the loaded title from starting the timer, and removing
                // before adding leaves exactly one subscription however often the property is set.
                m_macroEditUserControlTitle.TextChanged -= StartTimer;
                m_macroEditUserControlTitle.Text = _groupMembership.Title;
                m_macroEditUserControlTitle.TextChanged += StartTimer;
                m_macroEditUserControlTitle.Macros = _groupMembership.GetAvailableMacros();
            }
        }

        public MacroEditUserControl MacroEdit
        {
            get
            {
                return m_macroEditUserControlTitle;
            }
        }

        protected void StartTimer(Object sender, EventArgs args)
        {
            if (m_timer.Enabled)
            {
                m_timer.Stop();
            } // if

            // Any other sender always starts the timer; for the title editor it starts only when
            // the text differs from the stored title, so typing back to the original cancels a
            // pending write.
            if ((sender != m_macroEditUserControlTitle) || (_groupMembership.Title != m_macroEditUserControlTitle.Text))
            {
                m_timer.Start();
            } // if
        }

        protected virtual void ApplyGroupMembership(Object sender, EventArgs args)
        {
            // Stopped first so one quiet period produces a single write.
            m_timer.Stop();

            if (_groupMembership.Title != m_macroEditUserControlTitle.Text)
            {
                _groupMembership.Title = m_macroEditUserControlTitle.Text;
            } // if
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
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(global::SysaVo.WinForms.Data.GroupMembershipUserControl));
            this.m_labelTitle = new global::System.Windows.Forms.Label();
            this.m_macroEditUserControlTitle = new global::SysaVo.WinForms.Data.MacroEditUserControl();
            this.SuspendLayout();
            // 
            // m_labelTitle
            // 
            this.m_labelTitle.AutoSize = true;
            this.m_labelTitle.Location = new global::System.Drawing.Point(4, 6);
            this.m_labelTitle.Name = "m_labelTitle";
            this.m_labelTitle.Size = new global::System.Drawing.Size(29, 13);
            this.m_labelTitle.TabIndex = 0;
            this.m_labelTitle.Text = "label";
            // 
            // m_macroEditUserControlTitle
            // 
            this.m_macroEditUserControlTitle.BorderStyle = global::System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_macroEditUserControlTitle.KeyFont = null;
            this.m_macroEditUserControlTitle.Location = new global::System.Drawing.Point(106, 4);
            this.m_macroEditUserControlTitle.Name = "m_macroEditUserControlTitle";
            this.m_macroEditUserControlTitle.Size = new global::System.Drawing.Size(160, 20);
            this.m_macroEditUserControlTitle.TabIndex = 2;
            // 
            // GroupMembershipUserControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = global::System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.m_macroEditUserControlTitle);
            this.Controls.Add(this.m_labelTitle);
            this.Name = "GroupMembershipUserControl";
            this.Size = new global::System.Drawing.Size(269, 27);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
