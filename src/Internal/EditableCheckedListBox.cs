/*
 * Implements a list box that owner-draws each row with an optional check box, the item text and,
 * on the hovered row, a remove-button image at the right edge; clicking an item again, or pressing
 * F2 or Enter, lets the user edit its text in an inline TextBox. Checked state is kept as a list
 * of row positions, separate from the items, and is cleared whenever the data source changes.
 * Mouse down and mouse up hit-test the check-box glyph and the button area and store the results
 * in two flags. Those flags swallow the next selection-change notification and make the click
 * handlers skip editing, so pressing the glyph or the button does not also select the row. Check
 * toggles, remove requests and finished edits are reported through the ItemCheck, ItemRemoved and
 * ItemTextChanged events.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.VisualStyles;




namespace SysaVo.WinForms.Data.Internal
{
    public class EditableCheckedListBox : ListBox
    {

        /// <summary>
        /// Extra pixels added to the base item height in the constructor, giving room around the
        /// check box and text.
        /// </summary>
        private const int ItemPadding = 6;

        /// <summary>
        /// Width in pixels of the remove-button area; the image inside it is 16 pixels wide.
        /// </summary>
        private const int RemoveButtonWidth = 22;

        protected override void OnDataSourceChanged(EventArgs e)
        {
            // Checked positions and the horizontal extent refer to the old items, so they are
            // cleared before the base class raises its event.
            Reset();

            base.OnDataSourceChanged(e);
        }



        /// <summary>
        /// If the last press landed on the check box or the remove button, this notification is
        /// swallowed and both flags are cleared, so only the first selection change after that
        /// press is suppressed.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {

            if (_hotBounds)
            {

                // Reset State
                _hotBounds = false;
                _hot = false;

                // Don't Raise OnSelectedIndexChanged
                return;
            }

            if (_hot)
            {

                // Reset State
                _hotBounds = false;
                _hot = false;

                return;
            }

            base.OnSelectedIndexChanged(e);

        }

        /// <summary>
        /// Same suppression as the selected-index handler. Because either handler clears both
        /// flags, it only takes effect if it runs before the other one has cleared them.
        /// </summary>
        protected override void OnSelectedValueChanged(EventArgs e)
        {

            if (_hotBounds)
            {

                // Reset State
                _hotBounds = false;
                _hot = false;

                // Don't Raise OnSelectedValueChanged
                return;
            }

            if (_hot)
            {

                // Reset State
                _hotBounds = false;
                _hot = false;

                return;
            }

            base.OnSelectedValueChanged(e);

        }



        /// <summary>
        /// Paints one row from left to right: the background, then the check box, then the text,
        /// then the remove button on the hovered row only. It also grows HorizontalExtent so the
        /// horizontal scrollbar can reach the widest row painted so far.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e)
        {

            int index = e.Index;

            if (index < 0)
            {
                return;
            }

            if (index >= this.Items.Count)
            {
                return;
            }

            // Okay, we actually want to suppress almost everything here.

            Graphics g = e.Graphics;

            // The one-pixel shift is applied only to drawing. The hit tests in IndexBounds start
            // at the unshifted item rectangle.
            Rectangle bounds = e.Bounds;
            bounds.X += 1;


            bool selected = (e.State & DrawItemState.Selected) != 0;

            // Fill the background

            if (selected)
            {
                // We need to fill the selected item
                g.FillRectangle(new SolidBrush(SystemColors.Highlight), bounds);
            }
            else
            {
                g.FillRectangle(new SolidBrush(SystemColors.Window), bounds);
            }


            // Now draw the check box.

            bool isHot = (index == _hotUpButtonIndex);

            // Running width of the check-box column plus the text, used for HorizontalExtent at
            // the end.
            int total = 0;

            if (ShowCheckBox)
            {

                // Rows are checked by position, not by item identity.
                bool checkedState = _checkedIndicies.Contains(index);

                CheckBoxState state = isHot ?
                    (checkedState ? CheckBoxState.CheckedHot : CheckBoxState.UncheckedHot) :
                    (checkedState ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal);



                Size size = CheckBoxRenderer.GetGlyphSize(g, state);

                // Centres the glyph vertically: (Y + Bottom - height) / 2. For example, Y = 20,
                // Bottom = 40 and a 13-pixel glyph give 23, which is 3.5 pixels inside the
                // 20-pixel row.
                CheckBoxRenderer.DrawCheckBox(g, new Point(bounds.X, (bounds.Y + bounds.Bottom - size.Height) / 2), state);

                // The text starts 2 pixels after the glyph. ShowEdit and IndexButton use the same
                // offset.
                total += size.Width + 2;
                bounds.X += total;
                bounds.Width -= total;
            }



            object item2;

            // Now draw the item

            if (index < this.Items.Count)
            {
                item2 = this.Items[index];
            }
            else
            {
                item2 = string.Empty;
            }

            string item = item2.ToString();

            SizeF sz = g.MeasureString(item, e.Font);

            Color clr = (selected) ? SystemColors.HighlightText : SystemColors.WindowText;

            Brush brush = new SolidBrush(clr);

            try
            {
                g.DrawString(item, e.Font, brush, new Point(bounds.X, (bounds.Y + bounds.Bottom - (int)sz.Height) / 2));
            }
            finally
            {

                brush.Dispose();

            }





            if (this.ShowRemoveButton)
            {
                // The last row shows the button only when ShowRemoveButtonOnLast is set. For
                // example, with 5 items, row 4 needs that flag, while rows 0 to 3 do not.
                if (isHot && (this.ShowRemoveButtonOnLast || index < this.Items.Count - 1))
                {

                    // Centres the 16-pixel image within the row height.
                    bounds.Y += (this.ItemHeight - 16) / 2;

                    bounds.Width = RemoveButtonWidth;

                    // Right-aligns the button. When the rows are taller than the control in total
                    // (Items.Count * ItemHeight > Height), a vertical scrollbar is assumed and its
                    // width is subtracted. IndexButton uses the same formula, so the drawn button
                    // and its hit area stay aligned.
                    bounds.X = this.Width - bounds.Width - (this.Items.Count * this.ItemHeight > this.Height ? SystemInformation.VerticalScrollBarWidth : 0);

                    // Image 1 is drawn while the button is pressed (_hot) and image 0 otherwise.
                    // Both come from the strip split in the constructor.
                    g.DrawImage(_hot ? _imgs.Images[1] : _imgs.Images[0], bounds.Location);

                }
            }






            total += (int)sz.Width;

            // The extent only grows here. It returns to 0 only in Reset.
            this.HorizontalExtent = Math.Max(this.HorizontalExtent, total);


        }




        /// <summary>
        /// _hotBounds: the last mouse press or release was on a check-box glyph. _hot: the last
        /// press was on the remove button. Both are read by the selection-change and click
        /// handlers.
        /// </summary>
        private bool _hotBounds;
        private bool _hot;

        protected override void OnMouseDown(MouseEventArgs e)
        {
            int index = IndexFromPoint(e.X, e.Y);

            if (index < 0)
            {
                return;
            }

            if (index >= this.Items.Count)
            {
                return;
            }


            Rectangle bounds = GetItemRectangle(index);

            // Both flags are set before base.OnMouseDown runs, so they are already in place for
            // any selection change the press triggers.
            _hotBounds = IndexBounds(e, bounds);
            _hot = IndexButton(e, bounds, index);

            // Repaints the row so the pressed button image appears.
            if (_hot)
            {
                Invalidate(bounds);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Hit-tests the check-box glyph. The glyph sits at the row's left edge, is vertically
        /// centred and is the size of the CheckedHot glyph. Returns false when check boxes are
        /// hidden.
        /// </summary>
        private bool IndexBounds(MouseEventArgs e, Rectangle bounds)
        {
            if (!ShowCheckBox)
            {
                return false;
            }

            using (Graphics g = this.CreateGraphics())
            {

                Size size = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedHot);

                // Mirrors the vertical centring used in OnDrawItem so that clicks match the drawn
                // glyph.
                bounds.Y += (bounds.Height - size.Height) / 2;
                bounds.Width = size.Width;
                bounds.Height = size.Height;

            }

            return bounds.Contains(e.Location);
        }

        /// <summary>
        /// Hit-tests the remove button. Only the final X and width decide the horizontal range, and
        /// the full row height is the vertical range. The hovered row and ShowRemoveButtonOnLast
        /// are not consulted.
        /// </summary>
        private bool IndexButton(MouseEventArgs e, Rectangle bounds, int index)
        {

            if (!ShowRemoveButton)
            {
                return false;
            }

            using (Graphics g = this.CreateGraphics())
            {

                if (ShowCheckBox)
                {

                    Size size = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedHot);

                    bounds.X += size.Width + 2;

                }


                // Get x, y of item text
                object item2;

                if (index < this.Items.Count)
                {
                    item2 = this.Items[index];
                }
                else
                {
                    item2 = string.Empty;
                }

                string item = item2.ToString();
                SizeF sz = g.MeasureString(item, this.Font);

                // Same width as RemoveButtonWidth.
                bounds.Width = 22;

                // Align button right
                bounds.X = this.Width - bounds.Width - (this.Items.Count * this.ItemHeight > this.Height ? SystemInformation.VerticalScrollBarWidth : 0);

            }

            return bounds.Contains(e.Location);

        }


        /// <summary>
        /// Completes a click. A release on the glyph toggles the check, a release elsewhere on the
        /// button raises ItemRemoved, and the row is then repainted so the pressed image is
        /// cleared.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {


            int index = IndexFromPoint(e.X, e.Y);

            if (index < 0)
            {
                return;
            }

            if (index >= this.Items.Count)
            {
                return;
            }


            Rectangle bounds = GetItemRectangle(index);

            _hotBounds = IndexBounds(e, bounds);
            // Releasing ends the pressed-button state, whatever the outcome.
            _hot = false;


            // Check for check box event.
            if (_hotBounds)
            {


                // ItemCheck is raised before the list changes, so handlers that call
                // GetCheckedItems still see the previous state.
                if (_checkedIndicies.Contains(index))
                {

                    OnItemCheck(index, CheckState.Unchecked, CheckState.Checked);
                    _checkedIndicies.Remove(index);
                }
                else
                {
                    OnItemCheck(index, CheckState.Checked, CheckState.Unchecked);
                    _checkedIndicies.Add(index);

                }

            }
            // Check if clicked button.
            else if (IndexButton(e, bounds, index))
            {

                // The event carries no row index.
                OnItemRemoved();

            }


            Invalidate(bounds);

            base.OnMouseUp(e);


        }


        /// <summary>
        /// Counts consecutive clicks on the same selected row. The second click on that row opens
        /// the editor.
        /// </summary>
        int _selClickCount;
        int _selClickIndex;

        /// <summary>
        /// Clicks on the glyph or button are ignored and not counted. Example: clicking row 3
        /// selects it and sets the count to 1; clicking row 3 again makes it 2, opens the editor
        /// and resets the count. Clicking row 5 in between restarts the count for row 5.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {

            if (SelectedIndex < 0)
            {
                return;
            }

            if (SelectedIndex >= this.Items.Count)
            {
                return;
            }

            if (_hotBounds)
            {
                return;
            }

            if (_hot)
            {
                return;
            }


            if (_selClickIndex != SelectedIndex)
            {
                _selClickCount = 0;
                _selClickIndex = SelectedIndex;
            }


            _selClickCount += 1;


            // Clicked on an item index
            if (_selClickCount == 2)
            {
                // Resetting the count here means a third click starts a new pair.
                _selClickCount = 0;
                Rectangle bounds = GetItemRectangle(SelectedIndex);
                ShowEdit(bounds, SelectedIndex);
            }

            base.OnClick(e);
        }

        /// <summary>
        /// Also opens the editor, unless the double click was on the check box or the button.
        /// </summary>
        protected override void OnDoubleClick(EventArgs e)
        {
            if (SelectedIndex < 0)
            {
                return;
            }

            if (SelectedIndex >= this.Items.Count)
            {
                return;
            }


            if (_hot || _hotBounds)
            {
                return;
            }

            Rectangle bounds = GetItemRectangle(this.SelectedIndex);
            ShowEdit(bounds, this.SelectedIndex);

            base.OnDoubleClick(e);

        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyData includes modifiers, so Shift+F2 or Ctrl+Enter do not match.
            if (e.KeyData == Keys.F2 || e.KeyData == Keys.Return)
            {
                if (this.SelectedIndex >= 0)
                {
                    Rectangle bounds = GetItemRectangle(this.SelectedIndex);
                    ShowEdit(bounds, this.SelectedIndex);
                }
            }
            else if (e.KeyData == Keys.Delete)
            {
                // Delete raises ItemRemoved even when no row is selected.
                OnItemRemoved();
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Does nothing unless EnableEdit is set. Otherwise it lays the TextBox over the text part
        /// of the row, to the right of the check box and at full row height, and loads it with the
        /// item text selected.
        /// </summary>
        private void ShowEdit(Rectangle bounds, int index)
        {

            if (this.EnableEdit)
            {

                object item2;

                if (index < this.Items.Count)
                {
                    item2 = this.Items[index];
                }
                else
                {
                    item2 = string.Empty;
                }

                string item = item2.ToString();


                if (this.ShowCheckBox)
                {

                    using (Graphics g = this.CreateGraphics())
                    {

                        Size size = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedHot);

                        bounds.X += size.Width + 2;
                        bounds.Width -= size.Width + 2;

                    }
                }


                // The TextBox is a child of this control, so the item rectangle is already in the
                // right coordinates.
                this._text.Location = new Point(bounds.X, bounds.Y);
                this._text.Size = new Size(bounds.Width, bounds.Height);

                this._text.Text = item;
                this._text.SelectAll();

                this._text.Visible = true;
                // Focus matters: when focus later leaves the box, _text_LostFocus finishes the
                // edit.
                this._text.Focus();
            }



        }

        /// <summary>
        /// Restores the empty state: -1 means no hovered row and no click-tracked row, and the
        /// checked list and the scroll extent start from scratch.
        /// </summary>
        private void Reset()
        {

            _hotUpButtonIndex = -1;
            _selClickIndex = -1;

            _checkedIndicies = new List<int>();

            _selClickCount = 0;
            this.HorizontalExtent = 0;
        }

        /// <summary>
        /// Inline editor, created once in the constructor and reused for every edit.
        /// </summary>
        TextBox _text;

        /// <summary>
        /// Escape only hides the box. Hiding the focused box moves focus away, which calls
        /// OnItemTextChanged while _text.Visible may already be false. In that case no event is
        /// raised. Enter applies the edit, as leaving the box does.
        /// </summary>
        private void _text_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.KeyData == Keys.Escape)
            {
                _text.Visible = false;
                return;
            }

            if (e.KeyData == Keys.Return)
            {
                OnItemTextChanged();
                return;
            }

        }

        /// <summary>
        /// Leaving the box applies the edit. OnItemTextChanged ignores this call when the box is
        /// already hidden.
        /// </summary>
        private void _text_LostFocus(object sender, EventArgs e)
        {
            this.OnItemTextChanged();
        }


        public EditableCheckedListBox()
        {
            // Owner drawing is required so that OnDrawItem can paint the check box and the button.
            base.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;

            base.ItemHeight += ItemPadding;


            this._text = new System.Windows.Forms.TextBox();

            this._text.Visible = false;
            // Multiline lets the box take the row height set in ShowEdit instead of its
            // single-line font height.
            this._text.Multiline = true;


            this._text.LostFocus += new EventHandler(_text_LostFocus);
            this._text.KeyDown += new KeyEventHandler(_text_KeyDown);



            // Enables the horizontal scrollbar that HorizontalExtent, grown in OnDrawItem, drives.
            this.HorizontalScrollbar = true;



            this._imgs = new ImageList();


            this._imgs.ColorDepth = ColorDepth.Depth32Bit;
            this._imgs.ImageSize = new Size(16, 16);


            // AddStrip cuts the strip into 16x16 images. The drawing code uses index 0 (normal)
            // and index 1 (pressed).
            this._imgs.Images.AddStrip(Resources.redXButton);


            this.Controls.Add(_text);


            // Sets the hover, click-tracking and checked state before first use.
            Reset();
        }







        #region  Implementation.

        /// <summary>
        /// Positions of checked rows, in the order they were checked. This order is also the order
        /// GetCheckedItems returns.
        /// </summary>
        private List<int> _checkedIndicies;

        /// <summary>
        /// Row under the mouse pointer, or -1. It drives hot check-box drawing and whether the
        /// remove button is shown.
        /// </summary>
        private int _hotUpButtonIndex;


        #region Properties

        private bool _showRemoveButton;
        [DefaultValue(false)]
        public bool ShowRemoveButton
        {
            get
            {
                return _showRemoveButton;
            }
            set
            {
                _showRemoveButton = value;
            }
        }

        private bool _showRemoveButtonOnLast;
        [DefaultValue(false)]
        public bool ShowRemoveButtonOnLast
        {
            get
            {
                return _showRemoveButtonOnLast;
            }
            set
            {
                _showRemoveButtonOnLast = value;
            }
        }


        private bool _enableEdit;
        [DefaultValue(false)]
        public bool EnableEdit
        {
            get
            {
                return _enableEdit;
            }
            set
            {
                _enableEdit = value;
            }
        }

        private bool _showCheckBox = true;
        [DefaultValue(true)]
        public bool ShowCheckBox
        {
            get
            {
                return _showCheckBox;
            }
            set
            {
                _showCheckBox = value;
            }
        }




        #endregion




        #region Events

        public event EventHandler ItemTextChanged;

        /// <summary>
        /// Ends an edit. It runs only while the box is visible, so Enter followed by the resulting
        /// loss of focus raises the event once. Focus returns to the list before handlers run.
        /// </summary>
        private void OnItemTextChanged()
        {
            if (!_text.Visible)
            {
                return;
            }

            _text.Visible = false;
            this.Focus();

            if (ItemTextChanged == null)
            {
                return;
            }

            // The sender is the TextBox, so handlers read the new text from its Text property.
            ItemTextChanged(_text, EventArgs.Empty);
        }



        public event EventHandler ItemRemoved;

        private void OnItemRemoved()
        {
            if (ItemRemoved == null)
            {
                return;
            }


            ItemRemoved(this, EventArgs.Empty);
        }


        public event ItemCheckEventHandler ItemCheck;

        /// <summary>
        /// Raised before the change is applied. newValue is the state being moved to.
        /// </summary>
        private void OnItemCheck(int index, CheckState newValue, CheckState currentValue)
        {
            if (ItemCheck == null)
            {
                return;
            }


            ItemCheck(this, new ItemCheckEventArgs(index, newValue, currentValue));
        }




        #endregion






        /// <summary>
        /// Maps checked positions back to the current items, in the order they were checked.
        /// </summary>
        public List<Object> GetCheckedItems()
        {

            List<object> items = new List<object>();

            foreach (int index in _checkedIndicies)
            {

                items.Add(this.Items[index]);

            }

            return items;
        }


        /// <summary>
        /// Changes check state from code, raising ItemCheck and repainting only when the state
        /// actually changes. Checking an already-checked row does nothing.
        /// </summary>
        public void CheckItem(int index, bool value)
        {
            if (value && !_checkedIndicies.Contains(index))
            {
                OnItemCheck(index, CheckState.Checked, CheckState.Unchecked);

                _checkedIndicies.Add(index);

                this.Invalidate(GetItemRectangle(index));

            }
            else if (!value && _checkedIndicies.Contains(index))
            {
                OnItemCheck(index, CheckState.Unchecked, CheckState.Checked);

                _checkedIndicies.Remove(index);
                this.Invalidate(GetItemRectangle(index));
            }

        }







        /// <summary>
        /// Uses the current selection, and like ShowEdit it does nothing when EnableEdit is off.
        /// </summary>
        public void ShowEditTextBox()
        {
            Rectangle bounds = GetItemRectangle(SelectedIndex);
            ShowEdit(bounds, SelectedIndex);
        }


        private ImageList _imgs;

        /// <summary>
        /// Tracks the hovered row. Leaving early on the same row avoids repainting on every pixel
        /// of movement. On a row change, the old row and the new row are both repainted.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {

            int index = IndexFromPoint(e.Location);

            if (index < 0)
            {
                return;
            }

            if (index >= this.Items.Count)
            {
                return;
            }

            if (index == _hotUpButtonIndex)
            {
                return;
            }

            if (_hotUpButtonIndex >= 0)
            {
                this.Invalidate(this.GetItemRectangle(_hotUpButtonIndex));
            }

            _hotUpButtonIndex = index;

            this.Invalidate(this.GetItemRectangle(index));

        }


        /// <summary>
        /// Clears the hover state so the check-box highlight and the remove button disappear once
        /// the pointer leaves the control.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hotUpButtonIndex >= 0)
            {
                this.Invalidate(this.GetItemRectangle(_hotUpButtonIndex));
                _hotUpButtonIndex = -1;
            }
        }

        #endregion











    }
}
