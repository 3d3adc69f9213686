/*
 * Edits a list-of-values grouping in two editable list boxes: the left one shows the groups, the
 * right one the values of the selected group. Each box is bound to a fresh copy of the model's
 * list with a resource placeholder item appended. Its last index is therefore always the
 * placeholder, and every lower index maps to the same index in the model. Edit and remove events
 * from the boxes change the grouping's lists in place, call NotifyChanged on some of those paths,
 * then rebind the copies and restore a selection. GroupMembership must be set before these
 * handlers run, since they cast it.
 */
namespace SysaVo.WinForms.Data
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using SysaVo.WinForms.Data.Internal;

    internal class ListOfValuesGroupMembershipControl : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Cast to StringDataField.ListOfValuesGrouping wherever it is used, so assigning any other
        /// membership type fails at once inside SetBindings.
        /// </summary>
        private DataField.IGroupMembership m_groupMembership;
        private IContainer components;
        private Label m_labelGroupTitle;
        private Label m_labelGroupValues;
        /// <summary>
        /// The left box shows one entry per group plus the trailing placeholder.
        /// </summary>
        private EditableCheckedListBox m_editableCheckedListBoxGroups;
        /// <summary>
        /// The right box shows the selected group's values plus the trailing placeholder; it is
        /// emptied while the placeholder group is selected.
        /// </summary>
        private EditableCheckedListBox m_editableCheckedListBoxGroupValues;

        #endregion Private Fields

        #region Public Constructors

        public ListOfValuesGroupMembershipControl()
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
                // The bound copy replaces whatever the left box showed before.
                this.SetBindings();
                this.m_labelGroupTitle.Text = Resources.UIGroupingGroupTitle;
                this.m_labelGroupValues.Text = Resources.UIGroupingGroupValues;
            }
        }

        #endregion Public Properites

        #region Private Methods

        private void SetBindings()
        {
            StringDataField.ListOfValuesGrouping lGrouping =
                (StringDataField.ListOfValuesGrouping)this.m_groupMembership;

            // The copy, not the model list, is bound, so the placeholder never enters the model;
            // with groups A and B the box shows A, B, placeholder, and index 2 is the placeholder.
            List<StringDataField.ListOfValuesItem> lNewList = new List<StringDataField.ListOfValuesItem>(lGrouping.List);

            lNewList.Add(new StringDataField.ListOfValuesItem(Resources.ListOfValuesAddNew, new String[0]));

            this.m_editableCheckedListBoxGroups.DataSource = lNewList;
        }

        private void SetSubBinding()
        {
            // Requires a real group to be selected on the left, since SelectedItem is cast to
            // ListOfValuesItem and its Values are copied; callers check that the placeholder is
            // not the selected item.
            List<String> lNewList = new List<String>(((StringDataField.ListOfValuesItem)this.m_editableCheckedListBoxGroups.SelectedItem).Values);
            lNewList.Add(Resources.ListOfValuesAddNew);
            this.m_editableCheckedListBoxGroupValues.DataSource = lNewList;
        }

        private void m_editableCheckedListBoxGroups_SelectedIndexChanged(object aSender, EventArgs aEvenArgs)
        {
            if (this.m_editableCheckedListBoxGroups.SelectedIndex != (this.m_editableCheckedListBoxGroups.Items.Count - 1))           // Not the last one
            {
                this.SetSubBinding();
            }
            else
            {
                // The placeholder group has no values to edit, so the values box is cleared.
                this.m_editableCheckedListBoxGroupValues.DataSource = null;
            }
        }

        private void m_editableCheckedListBoxGroups_ItemTextChanged(object aSender, EventArgs aEvenArgs)
        {
            TextBox lTextBox = (TextBox)aSender;

            // Text still equal to the placeholder means nothing was typed, so the model is left
            // alone.
            if (lTextBox.Text.Equals(Resources.ListOfValuesAddNew))
            {
                return;
            }

            StringDataField.ListOfValuesGrouping lGrouping =
                (StringDataField.ListOfValuesGrouping)this.GroupMembership;

            if (this.m_editableCheckedListBoxGroups.SelectedIndex != (this.m_editableCheckedListBoxGroups.Items.Count - 1))       // Not the last one
            {
                lGrouping.List[this.m_editableCheckedListBoxGroups.SelectedIndex].Title = lTextBox.Text;

                lGrouping.NotifyChanged();
            }
            else
            {
                // Editing the placeholder appends a new group with no values.
                lGrouping.List.Add(new StringDataField.ListOfValuesItem(lTextBox.Text, new String[0]));
            }

            // Rebinding resets the box's selection, so the index is saved first and restored
            // afterwards. After an append the saved index points at the new group, because the
            // placeholder moved one place down: A, B, placeholder with text C at index 2 becomes
            // A, B, C, placeholder with C selected.
            Int32 lSelectedIndex = this.m_editableCheckedListBoxGroups.SelectedIndex;

            this.SetBindings();

            this.m_editableCheckedListBoxGroups.SelectedIndex = lSelectedIndex;
        }

        private void m_editableCheckedListBoxGroups_ItemRemoved(object aSender, EventArgs aEvenArgs)
        {
            // Remove requests on the placeholder are ignored.
            if (this.m_editableCheckedListBoxGroups.SelectedIndex != (this.m_editableCheckedListBoxGroups.Items.Count - 1))           // Not the last one
            {
                StringDataField.ListOfValuesGrouping lGrouping =
                    (StringDataField.ListOfValuesGrouping)this.GroupMembership;
                lGrouping.List.RemoveAt(this.m_editableCheckedListBoxGroups.SelectedIndex);

                this.SetBindings();
            }
        }

        private void m_editableCheckedListBoxGroupValues_ItemTextChanged(object aSender, EventArgs aEvenArgs)
        {
            TextBox lTextBox = (TextBox)aSender;

            if (lTextBox.Text.Equals(Resources.ListOfValuesAddNew))
            {
                return;
            }

            StringDataField.ListOfValuesGrouping lGrouping =
                (StringDataField.ListOfValuesGrouping)this.GroupMembership;
            // This is the model's own Values list, so the edits below change the grouping
            // directly; the box holds only a copy.
            List<String> lStringList = lGrouping.List[this.m_editableCheckedListBoxGroups.SelectedIndex].Values;

            if (this.m_editableCheckedListBoxGroupValues.SelectedIndex != (this.m_editableCheckedListBoxGroupValues.Items.Count - 1))       // Not the last one
            {
                lStringList[this.m_editableCheckedListBoxGroupValues.SelectedIndex] = lTextBox.Text;
            }
            else
            {
                lStringList.Add(lTextBox.Text);
            }

            lGrouping.NotifyChanged();

            // The selection moves one entry down after an edit: editing x in x, y, placeholder
            // selects y, while appending z selects the new placeholder at index 3, ready for the
            // next value.
            Int32 lSelectedIndexRight = this.m_editableCheckedListBoxGroupValues.SelectedIndex + 1;
            this.SetSubBinding();
            this.m_editableCheckedListBoxGroupValues.SelectedIndex = lSelectedIndexRight;
        }

        private void m_editableCheckedListBoxGroupValues_ItemRemoved(object aSender, EventArgs aEvenArgs)
        {
            if (this.m_editableCheckedListBoxGroupValues.SelectedIndex != (this.m_editableCheckedListBoxGroupValues.Items.Count - 1))           // Not the last one
            {
                StringDataField.ListOfValuesGrouping lGrouping =
                    (StringDataField.ListOfValuesGrouping)this.GroupMembership;
                // The left box's selection picks which group loses the value; its index equals the
                // model index because of the copy made in SetBindings.
                List<String> lStringList = lGrouping.List[this.m_editableCheckedListBoxGroups.SelectedIndex].Values;
                lStringList.RemoveAt(this.m_editableCheckedListBoxGroupValues.SelectedIndex);

                lGrouping.NotifyChanged();

                this.SetSubBinding();
            }
        }

        private void InitializeComponent()
        {
            this.m_labelGroupTitle = new Label();
            this.m_labelGroupValues = new Label();
            this.m_editableCheckedListBoxGroupValues = new EditableCheckedListBox();
            this.m_editableCheckedListBoxGroups = new EditableCheckedListBox();
            this.SuspendLayout();
            // 
            // m_labelGroupTitle
            // 
            this.m_labelGroupTitle.AutoSize = true;
            this.m_labelGroupTitle.Location = new Point(5, 6);
            this.m_labelGroupTitle.Name = "m_labelGroupTitle";
            this.m_labelGroupTitle.Size = new Size(29, 13);
            this.m_labelGroupTitle.TabIndex = 9;
            this.m_labelGroupTitle.Text = "label";
            // 
            // m_labelGroupValues
            // 
            this.m_labelGroupValues.AutoSize = true;
            this.m_labelGroupValues.Location = new Point(138, 6);
            this.m_labelGroupValues.Name = "m_labelGroupValues";
            this.m_labelGroupValues.Size = new Size(29, 13);
            this.m_labelGroupValues.TabIndex = 18;
            this.m_labelGroupValues.Text = "label";
            // 
            // m_editableCheckedListBoxGroupValues
            // 
            this.m_editableCheckedListBoxGroupValues.DrawMode = DrawMode.OwnerDrawVariable;
            this.m_editableCheckedListBoxGroupValues.EnableEdit = true;
            this.m_editableCheckedListBoxGroupValues.FormattingEnabled = true;
            this.m_editableCheckedListBoxGroupValues.HorizontalScrollbar = true;
            this.m_editableCheckedListBoxGroupValues.ItemHeight = 19;
            this.m_editableCheckedListBoxGroupValues.Location = new Point(141, 22);
            this.m_editableCheckedListBoxGroupValues.Name = "m_editableCheckedListBoxGroupValues";
            this.m_editableCheckedListBoxGroupValues.ShowCheckBox = false;
            this.m_editableCheckedListBoxGroupValues.ShowRemoveButton = true;
            this.m_editableCheckedListBoxGroupValues.Size = new Size(127, 115);
            this.m_editableCheckedListBoxGroupValues.TabIndex = 20;
            this.m_editableCheckedListBoxGroupValues.ItemTextChanged += new EventHandler(this.m_editableCheckedListBoxGroupValues_ItemTextChanged);
            this.m_editableCheckedListBoxGroupValues.ItemRemoved += new EventHandler(this.m_editableCheckedListBoxGroupValues_ItemRemoved);
            // 
            // m_editableCheckedListBoxGroups
            // 
            this.m_editableCheckedListBoxGroups.DrawMode = DrawMode.OwnerDrawVariable;
            this.m_editableCheckedListBoxGroups.EnableEdit = true;
            this.m_editableCheckedListBoxGroups.FormattingEnabled = true;
            this.m_editableCheckedListBoxGroups.HorizontalScrollbar = true;
            this.m_editableCheckedListBoxGroups.ItemHeight = 19;
            this.m_editableCheckedListBoxGroups.Location = new Point(8, 22);
            this.m_editableCheckedListBoxGroups.Name = "m_editableCheckedListBoxGroups";
            this.m_editableCheckedListBoxGroups.ShowCheckBox = false;
            this.m_editableCheckedListBoxGroups.ShowRemoveButton = true;
            this.m_editableCheckedListBoxGroups.Size = new Size(127, 115);
            this.m_editableCheckedListBoxGroups.TabIndex = 19;
            this.m_editableCheckedListBoxGroups.ItemTextChanged += new EventHandler(this.m_editableCheckedListBoxGroups_ItemTextChanged);
            this.m_editableCheckedListBoxGroups.ItemRemoved += new EventHandler(this.m_editableCheckedListBoxGroups_ItemRemoved);
            this.m_editableCheckedListBoxGroups.SelectedIndexChanged += new EventHandler(this.m_editableCheckedListBoxGroups_SelectedIndexChanged);
            // 
            // StringListOfValuesGroupMembershipUserControl
            // 
            this.Controls.Add(this.m_editableCheckedListBoxGroupValues);
            this.Controls.Add(this.m_editableCheckedListBoxGroups);
            this.Controls.Add(this.m_labelGroupValues);
            this.Controls.Add(this.m_labelGroupTitle);
            this.Name = "StringListOfValuesGroupMembershipUserControl";
            this.Size = new Size(1276, 643);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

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
