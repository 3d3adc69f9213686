using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace SysaVo.WinForms.Data
{
    /// <summary>
    /// Provides an area in which the user can enter macro text.
    /// </summary>
    public class MacroEditUserControl : UserControl
    {
        #region Variables

        private System.ComponentModel.IContainer components;
        private RichTextBox m_richTextBox;

        private int m_elementStart = 0;
        private string m_elementText = String.Empty;
        private List<string> m_macroNames = new List<string>();
        private Font m_keyFont = null;

        private ListBox m_listBoxMacros;
        private ToolStripDropDown m_toolStripDropDownMacros;

        #endregion

        public MacroEditUserControl()
        {
            InitializeComponent();

            // The list box lives inside a ToolStripDropDown so it can pop up over the text below
            // the caret without being placed on the form's layout.
            m_listBoxMacros = new ListBox();
            m_listBoxMacros.Name = "m_listBoxMacros";
            m_listBoxMacros.Size = new Size(200, 200);
            m_listBoxMacros.Visible = false;
            m_listBoxMacros.FormattingEnabled = true;
            m_listBoxMacros.KeyPress += new KeyPressEventHandler(OnListKeyPress);
            m_listBoxMacros.DoubleClick += new EventHandler(OnListDoubleClick);

            m_toolStripDropDownMacros = new ToolStripDropDown();

            // Zero margin and padding make the drop-down's size match the 200x200 list box
            // exactly.
            ToolStripControlHost host = new ToolStripControlHost(m_listBoxMacros);
            host.Margin = System.Windows.Forms.Padding.Empty;
            host.Padding = System.Windows.Forms.Padding.Empty;
            m_toolStripDropDownMacros.Items.Add(host);
        }

        #region EventHandlers

        void OnListDoubleClick(object sender, EventArgs e)
        {
            if (m_listBoxMacros.SelectedItem != null)
            {
                m_toolStripDropDownMacros.Hide();

                // The selection covers the text typed since the open brace, which sits at
                // m_elementStart, so it is replaced by the chosen name plus the closing brace.
                m_richTextBox.Select(m_elementStart + 1, m_elementText.Length);
                m_richTextBox.SelectedText = m_listBoxMacros.SelectedItem.ToString() + '}';

                m_elementText = String.Empty;
            }
        }

        /// <summary>
        /// Handles the KeyPress event of the macro list box.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
        private void OnListKeyPress(object sender, KeyPressEventArgs e)
        {
            #region Determine what specific character was typed

            //  No since to process further -- A close brace is always allowed.
            if (e.KeyChar == '}')
            {
                // A close brace accepts whatever was typed as the macro name, even if it matches
                // no list entry.
                m_toolStripDropDownMacros.Hide();
                m_richTextBox.Select(m_elementStart + 1, m_elementText.Length);
                m_richTextBox.SelectedText = m_elementText.ToString() + '}';
                m_elementText = String.Empty;
                return;
            }
            //  Handle case of enter key being pressed while a macro is selected
            else if (e.KeyChar == 13 && m_listBoxMacros.SelectedItem != null)
            {
                //  User selects top-most item in list
                m_toolStripDropDownMacros.Hide();
                m_richTextBox.Select(m_elementStart + 1, m_elementText.Length);
                m_richTextBox.SelectedText = m_listBoxMacros.SelectedItem.ToString() + '}';
                m_elementText = String.Empty;
                return;
            }
            //  Handle case of back space being pressed: Immediately erase previously typed character
            else if (e.KeyChar == 8)
            {
                // While the list has focus, the rich text box never sees the key, so backspace is
                // applied to its text here.
                int start = m_richTextBox.SelectionStart;
                // The removed character is the last one of the element: open brace at
                // m_elementStart, then the typed text. For example, with the brace at 5 and "ab"
                // typed, index 7 is removed. With nothing typed, the brace itself is removed.
                m_richTextBox.Text = m_richTextBox.Text.Remove(m_elementStart + m_elementText.Length, 1);

                //  Nothing more to be deleted?  Then get out of here
                if (m_elementText.Length <= 0)
                {
                    m_richTextBox.SelectionStart = m_elementStart;
                    m_toolStripDropDownMacros.Hide();
                    OnTextChanged(EventArgs.Empty);
                    return;
                }

                m_elementText = m_elementText.Remove(m_elementText.Length - 1);
                m_richTextBox.SelectionStart = start - 1;
            }
            //  Another key was pressed: Insert it into the current element
            else
            {
                // Typed characters go into the text box at the caret and are also kept in
                // m_elementText for prefix matching.
                string typed = e.KeyChar.ToString();
                m_richTextBox.SelectedText = typed;
                m_elementText += typed;
            }
            #endregion

            //  Select the first macro that starts with the entered text
            object firstObject = null;
            foreach (object o in m_listBoxMacros.Items)
            {
                //  Determine whether the macro starts with entered text
                //  - We use a named argument in the substring search for clarity
                if (o.ToString().StartsWith(m_elementText, ignoreCase: true, culture: null))
                {
                    firstObject = o;
                    break;
                }
            }

            m_listBoxMacros.SelectedItem = firstObject;
            // Marking the key handled keeps the list box from running its own type-ahead search.
            e.Handled = true;
        }

        /// <summary>
        /// Handles the KeyPress event of the m_richTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyPressEventArgs"/> instance containing the event data.</param>
        private void OnRichTextBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            //  Open-Brace, when on its own, indicates we start a macro
            if (e.KeyChar == '{')
            {
                // This is the caret position before the brace is inserted, so it ends up as the
                // brace's index.
                m_elementStart = m_richTextBox.SelectionStart;
                m_elementText = String.Empty;

                //  Place the macro names into the list
                m_macroNames.Sort(StringComparer.Ordinal);
                // The list is rebuilt on every open brace, so changes to Macros show up the next
                // time the list opens.
                m_listBoxMacros.Items.Clear();
                m_listBoxMacros.Items.AddRange(m_macroNames.ToArray());

                //  Display the list such that it is just underneath the cursor
                ShowMacroList();
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the m_richTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnRichTextBoxTextChanged(object sender, EventArgs e)
        {
            // Recoloring detaches this handler itself, so the font changes it makes do not cause
            // this to run again.
            UpdateRichText();
            OnTextChanged(EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// Raises the TextChanged event, unless the macro list is being shown.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnTextChanged(EventArgs e)
        {
            // TextChanged is held back while the list is open so that listeners do not see
            // half-typed macro names. It is raised once the list closes through backspace or text
            // changes.
            if (m_toolStripDropDownMacros == null || !m_toolStripDropDownMacros.Visible)
                base.OnTextChanged(e);
        }

        /// <summary>
        /// Refreshes the colorization when the control becomes visible.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (Visible)
                UpdateRichText();
        }

        /// <summary>
        /// Updates the rich text box control with colorization, as is appropriate.
        /// </summary>
        private void UpdateRichText()
        {
            // Changing SelectionFont raises TextChanged, so the handler is detached to avoid
            // recursion and is reattached at the end.
            m_richTextBox.TextChanged -= OnRichTextBoxTextChanged;

            if (m_richTextBox.Font == null)
            {
                m_richTextBox.Font = m_richTextBox.SelectionFont;
            }

            //  Derive the key font from the base font, if none was given
            if (KeyFont == null)
            {
                Font baseFont = m_richTextBox.Font;
                // The key font flips the bold style of the base font, so macros always stand out
                // from the plain text.
                KeyFont = new Font(baseFont, baseFont.Bold ? FontStyle.Regular : FontStyle.Bold);
            }

            int cursorPos = m_richTextBox.SelectionStart;

            //  Colorize all background text
            m_richTextBox.SelectionStart = 0;
            m_richTextBox.SelectionLength = m_richTextBox.Text.Length;
            m_richTextBox.SelectionFont = m_richTextBox.Font;

            int start = m_richTextBox.Find("{", 0, RichTextBoxFinds.None);

            // Each macro runs from "{" through the next "}". An unclosed brace is colored to the
            // end of the text. A "{" inside a macro starts its own span from that point.
            while (start >= 0 && start < m_richTextBox.Text.Length)
            {
                //  Colorize to the closing brace "}", or to the end of the text
                int end = m_richTextBox.Find("}", start, RichTextBoxFinds.None);
                if (end < 0)
                {
                    end = m_richTextBox.Text.Length - 1;
                }
                m_richTextBox.SelectionStart = start;
                m_richTextBox.SelectionLength = end - start + 1;
                m_richTextBox.SelectionFont = KeyFont;

                int next = m_richTextBox.Find("{", start + 1, RichTextBoxFinds.None);
                // This stops the loop if Find wraps or returns a position that does not move
                // forward.
                if (next <= start)
                    break;
                start = next;
            }


            //  Revert selection
            m_richTextBox.SelectionStart = cursorPos;
            m_richTextBox.SelectionLength = 0;
            m_richTextBox.SelectionFont = m_richTextBox.Font;

            m_richTextBox.TextChanged += OnRichTextBoxTextChanged;

            Refresh();
        }

        private void ShowMacroList()
        {
            Point p = m_richTextBox.GetPositionFromCharIndex(m_richTextBox.SelectionStart);
            // The offset is the control's full height rather than the line height, so the list
            // opens below the whole box.
            p.Y = p.Y + m_richTextBox.Height;

            m_toolStripDropDownMacros.Show(m_richTextBox, p);

            // Focus moves to the list so that the keys typed next go to OnListKeyPress rather than
            // the text box.
            m_listBoxMacros.Focus();
        }

        #region Properties

        /// <summary>
        /// Gets or sets the macro names.
        /// </summary>
        /// <value>The macro names.</value>
        public ICollection<string> Macros
        {
            get { return m_macroNames; }
            set
            {
                // The given collection is copied, so later changes to it do not reach this
                // control.
                m_macroNames = new List<string>(value);
            }
        }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return m_richTextBox.Text; }
            set
            {
                m_richTextBox.Text = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is drop down visible.
        /// </summary>
        /// <value><c>true</c> if this instance is drop down visible; otherwise, <c>false</c>.</value>
        public bool IsDropDownVisible
        {
            get
            {
                return this.m_toolStripDropDownMacros.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the key font.
        /// </summary>
        /// <value>The key font.</value>
        public Font KeyFont
        {
            get
            {
                return m_keyFont;
            }

            set
            {
                m_keyFont = value;
            }
        }

        #endregion

        /// <summary>
        /// Updates the location of the macro-autocomplete drop down control to reflect cursor position changes.
        /// </summary>
        public void UpdateLocation()
        {
            //  No need to do anything if there's no active list
            if (IsDropDownVisible == false)
                return;

            //  Dismiss and re-show the autocomplete control
            m_toolStripDropDownMacros.Hide();
            // Reopening the list places it at the current caret position.
            ShowMacroList();
        }

        #region Component Designer generated code
        #pragma warning disable 1591

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_richTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // m_richTextBox
            // 
            this.m_richTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_richTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_richTextBox.Location = new System.Drawing.Point( 0, 0 );
            this.m_richTextBox.Multiline = false;
            this.m_richTextBox.Name = "m_richTextBox";
            this.m_richTextBox.Size = new System.Drawing.Size( 98, 18 );
            this.m_richTextBox.TabIndex = 0;
            this.m_richTextBox.Text = "";
            this.m_richTextBox.TextChanged += new System.EventHandler( this.OnRichTextBoxTextChanged );
            this.m_richTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler( this.OnRichTextBoxKeyPress );
            // 
            // MacroEditUserControl
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add( this.m_richTextBox );
            this.Name = "MacroEditUserControl";
            this.Size = new System.Drawing.Size( 98, 18 );
            this.ResumeLayout( false );

        }

        #endregion
    }
}
