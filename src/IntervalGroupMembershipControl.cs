/*
 * Edits the intervals of an interval grouping: an embedded interval editor holds the grouping and
 * its selection, while three text boxes mirror the selected interval's from, to and title values.
 * Assigning GroupMembership hands the grouping to the editor and hooks its interval-added event.
 * Each time that event fires, the boxes are refilled and are enabled only while an interval is
 * selected. Typing into a box writes straight back into the selected interval and rebuilds the
 * editor's segments. The TextChanged handlers are detached whenever the code itself sets box text,
 * so those writes do not loop back into the interval.
 */
namespace SysaVo.WinForms.Data
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    internal class IntervalGroupMembershipControl : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Holds the grouping last assigned through GroupMembership; the setter also requires it to
        /// be a StringDataField.IntervalGrouping.
        /// </summary>
        private DataField.IGroupMembership m_groupMembership;
        private IContainer components;
        private TextBox m_textBoxGroupTitle;
        private Label m_labelGroupTitle;
        private TextBox m_textBoxFrom;
        private Label m_labelFrom;
        private TextBox m_textBoxTo;
        private Label m_labelTo;
        private Button m_buttonDelete;
        /// <summary>
        /// Owns the grouping's intervals and the current selection; every read of the selected
        /// interval in this class goes through its GetStringSelected.
        /// </summary>
        private IntervalEditControl<Double, Double> m_intervalEditUserControl;

        #endregion Private Fields

        #region Public Constructors

        public IntervalGroupMembershipControl()
        {
            this.InitializeComponent();
            this.AutoSize = true;
            this.Dock = DockStyle.Fill;
        }

        #endregion Public Constructors

        #region Public Properites

        public DataField.IGroupMembership GroupMembership
        {
            get { return this.m_groupMembership; }
            set
            {
                this.m_groupMembership = value;
                // The cast throws InvalidCastException for any other non-null membership type, so
                // only interval groupings can be assigned.
                StringDataField.IntervalGrouping lGrouping = (StringDataField.IntervalGrouping)value;
                // The handler is hooked before the grouping is passed on, so it is already in
                // place for any event the editor raises while taking the grouping.
                this.m_intervalEditUserControl.SubscribeIntervalAdded(new EventHandler(this.m_intervalEditUserControl_IntervalEditedChanged));
                this.m_intervalEditUserControl.SetStringGrouping(lGrouping);
                // Captions come from resources here, so the labels show the designer's placeholder
                // text until a grouping is assigned.
                this.m_labelGroupTitle.Text = Resources.UIGroupingGroupTitle;
                this.m_labelFrom.Text = Resources.UIGroupingFrom;
                this.m_labelTo.Text = Resources.UIGroupingTo;
            }
        }

        #endregion Public Properites

        #region Private Methods

        /// <summary>
        /// The editor knows the selection, so deletion is left to it; the selection handler
        /// disables this button when nothing is selected.
        /// </summary>
        private void _buttonDelete_Click(object aSender, EventArgs aEvenArgs)
        {
            this.m_intervalEditUserControl.DeleteSelectedInterval();
        }

        private void InitializeComponent()
        {
            this.m_textBoxGroupTitle = new TextBox();
            this.m_labelGroupTitle = new Label();
            this.m_textBoxFrom = new TextBox();
            this.m_labelFrom = new Label();
            this.m_textBoxTo = new TextBox();
            this.m_labelTo = new Label();
            this.m_buttonDelete = new Button();
            this.m_intervalEditUserControl = new IntervalEditControl<Double, Double>();
            this.SuspendLayout();
            // 
            // m_textBoxGroupTitle
            // 
            this.m_textBoxGroupTitle.Enabled = false;
            this.m_textBoxGroupTitle.Location = new Point(106, 48);
            this.m_textBoxGroupTitle.Name = "m_textBoxGroupTitle";
            this.m_textBoxGroupTitle.Size = new Size(160, 20);
            this.m_textBoxGroupTitle.TabIndex = 10;
            // 
            // m_labelGroupTitle
            // 
            this.m_labelGroupTitle.AutoSize = true;
            this.m_labelGroupTitle.Location = new Point(7, 51);
            this.m_labelGroupTitle.Name = "m_labelGroupTitle";
            this.m_labelGroupTitle.Size = new Size(29, 13);
            this.m_labelGroupTitle.TabIndex = 9;
            this.m_labelGroupTitle.Text = "label";
            // 
            // m_textBoxFrom
            // 
            this.m_textBoxFrom.Enabled = false;
            this.m_textBoxFrom.Location = new Point(106, 72);
            this.m_textBoxFrom.Name = "m_textBoxFrom";
            this.m_textBoxFrom.Size = new Size(160, 20);
            this.m_textBoxFrom.TabIndex = 19;
            // 
            // m_labelFrom
            // 
            this.m_labelFrom.AutoSize = true;
            this.m_labelFrom.Location = new Point(7, 75);
            this.m_labelFrom.Name = "m_labelFrom";
            this.m_labelFrom.Size = new Size(29, 13);
            this.m_labelFrom.TabIndex = 18;
            this.m_labelFrom.Text = "label";
            // 
            // m_textBoxTo
            // 
            this.m_textBoxTo.Enabled = false;
            this.m_textBoxTo.Location = new Point(106, 96);
            this.m_textBoxTo.Name = "m_textBoxTo";
            this.m_textBoxTo.Size = new Size(160, 20);
            this.m_textBoxTo.TabIndex = 21;
            // 
            // m_labelTo
            // 
            this.m_labelTo.AutoSize = true;
            this.m_labelTo.Location = new Point(7, 96);
            this.m_labelTo.Name = "m_labelTo";
            this.m_labelTo.Size = new Size(29, 13);
            this.m_labelTo.TabIndex = 20;
            this.m_labelTo.Text = "label";
            // 
            // m_intervalEditUserControl
            // 
            this.m_intervalEditUserControl.Location = new Point(7, 3);
            this.m_intervalEditUserControl.Margin = new Padding(0);
            this.m_intervalEditUserControl.Name = "m_intervalEditUserControl";
            this.m_intervalEditUserControl.Size = new Size(259, 40);
            this.m_intervalEditUserControl.TabIndex = 8;
            // 
            // m_buttonDelete
            // 
            this.m_buttonDelete.Location = new Point(106, 122);
            this.m_buttonDelete.Name = "m_buttonDelete";
            this.m_buttonDelete.Size = new Size(160, 23);
            this.m_buttonDelete.TabIndex = 22;
            this.m_buttonDelete.Text = "Delete interval";
            this.m_buttonDelete.UseVisualStyleBackColor = true;
            this.m_buttonDelete.Click += new EventHandler(this._buttonDelete_Click);
            // 
            // StringIntervalGroupMembershipUserControl
            // 
            this.Controls.Add(this.m_textBoxTo);
            this.Controls.Add(this.m_labelTo);
            this.Controls.Add(this.m_textBoxFrom);
            this.Controls.Add(this.m_labelFrom);
            this.Controls.Add(this.m_textBoxGroupTitle);
            this.Controls.Add(this.m_labelGroupTitle);
            this.Controls.Add(this.m_intervalEditUserControl);
            this.Controls.Add(this.m_buttonDelete);
            this.Name = "StringIntervalGroupMembershipUserControl";
            this.Size = new Size(1276, 643);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Runs when the editor reports an interval change; it reloads the boxes from the
        /// selection, or clears them when there is none.
        /// </summary>
        private void m_intervalEditUserControl_IntervalEditedChanged(object sender, EventArgs e)
        {
            Boolean lEnable = (this.m_intervalEditUserControl.GetStringSelected() != null);
            this.m_textBoxFrom.Enabled = lEnable;
            this.m_textBoxTo.Enabled = lEnable;
            this.m_textBoxGroupTitle.Enabled = lEnable;
            this.m_buttonDelete.Enabled = lEnable;
            // Detaching first keeps the Text assignments below from firing the TextChanged
            // handlers, which would write the same values back into the interval and rebuild
            // segments; removing a handler that was never added does nothing, so the first call is
            // harmless.
            this.RemoveInternalEventHandlers();

            if (lEnable)
            {
                this.m_textBoxFrom.Text = this.m_intervalEditUserControl.GetStringSelected().From;
                this.m_textBoxTo.Text = this.m_intervalEditUserControl.GetStringSelected().To;
                this.m_textBoxGroupTitle.Text = this.m_intervalEditUserControl.GetStringSelected().Title;
            }
            else
            {
                this.m_textBoxFrom.Text = String.Empty;
                this.m_textBoxTo.Text = String.Empty;
                this.m_textBoxGroupTitle.Text = String.Empty;
            }

            // Handlers are reattached once per call after the removal above, so each box keeps a
            // single subscription however often this runs.
            this.AddInternalEventHandlers();
        }

        #region Internal Event Handling

        private void AddInternalEventHandlers()
        {
            this.m_textBoxFrom.TextChanged += new EventHandler(this.m_textBoxFrom_TextChanged);
            this.m_textBoxTo.TextChanged += new EventHandler(this.m_textBoxTo_TextChanged);
            this.m_textBoxGroupTitle.TextChanged += new EventHandler(this.m_textBoxGroupTitle_TextChanged);
        }

        private void RemoveInternalEventHandlers()
        {
            this.m_textBoxFrom.TextChanged -= new EventHandler(this.m_textBoxFrom_TextChanged);
            this.m_textBoxTo.TextChanged -= new EventHandler(this.m_textBoxTo_TextChanged);
            this.m_textBoxGroupTitle.TextChanged -= new EventHandler(this.m_textBoxGroupTitle_TextChanged);
        }

        private void m_textBoxGroupTitle_TextChanged(object aSender, EventArgs aEvenArgs)
        {
            // GetStringSelected can return null, and then there is nothing to write to.
            if (this.m_intervalEditUserControl.GetStringSelected() != null)
            {
                this.m_intervalEditUserControl.GetStringSelected().Title = this.m_textBoxGroupTitle.Text;

                // Asks the editor to rebuild its segments from the changed interval.
                this.m_intervalEditUserControl.ResetSegments();
            }
        }

        private void m_textBoxFrom_TextChanged(object aSender, EventArgs aEvenArgs)
        {
            if (this.m_intervalEditUserControl.GetStringSelected() != null)
            {
                this.m_intervalEditUserControl.GetStringSelected().From = this.m_textBoxFrom.Text;

                this.m_intervalEditUserControl.ResetSegments();

                // Only the title box is refreshed, with the handlers detached, so the Title the
                // interval now holds is shown without being written back to it.
                this.RemoveInternalEventHandlers();
                this.m_textBoxGroupTitle.Text = this.m_intervalEditUserControl.GetStringSelected().Title;
                this.AddInternalEventHandlers();
            }
        }

        private void m_textBoxTo_TextChanged(object aSender, EventArgs aEvenArgs)
        {
            if (this.m_intervalEditUserControl.GetStringSelected() != null)
            {
                // Mirrors the from handler: write the value, rebuild the segments, then refresh
                // the title box without re-entering its handler.
                this.m_intervalEditUserControl.GetStringSelected().To = this.m_textBoxTo.Text;

                this.m_intervalEditUserControl.ResetSegments();

                this.RemoveInternalEventHandlers();
                this.m_textBoxGroupTitle.Text = this.m_intervalEditUserControl.GetStringSelected().Title;
                this.AddInternalEventHandlers();
            }
        }

        #endregion Internal Event Handling

        /// <summary>
        /// Frees components only when disposing is true and the container exists, then lets
        /// UserControl release the rest.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Private Methods
    }
}
