/*
 * Shows a numeric filter value as a plain label and swaps in a NumericUpDown for editing when the
 * mouse enters the label. It swaps back when the pointer leaves, or when focus moves away while
 * the pointer is outside. Typed text is parsed into the up-down value as it changes, and the label
 * copies the resulting text. Every value change raises ConditionChanged through the base class.
 * Once a field is set, the number of decimal places follows the numeric data field's precision.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Implements the special behavior for numeric condition editors where the label must
	/// be displayed when not in edit mode but the updown box must be displayed when in edit mode.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class NumericConditionEditor : ConditionEditorBase
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.NumericUpDown m_upDown;
		private System.Windows.Forms.Label m_label;

		internal NumericConditionEditor()
			: base()
		{
			InitializeComponent();
			// Widens the range to the whole decimal range, so no filter value is clamped.
			m_upDown.Maximum = decimal.MaxValue;
			m_upDown.Minimum = decimal.MinValue;
			m_upDown.Visible = false;
			m_label.Text = m_upDown.Text;
			m_label.MouseEnter += new EventHandler(m_label_MouseEnter);
			m_upDown.MouseLeave += new EventHandler(m_upDown_MouseLeave);
			m_upDown.TextChanged += new EventHandler(m_upDown_TextChanged);
			m_upDown.LostFocus += new EventHandler(m_upDown_LostFocus);
		}

		private void m_upDown_LostFocus(object sender, EventArgs e)
		{
			Rectangle rect = m_upDown.DisplayRectangle;
			// Shrinks the rectangle by 3 pixels on each side, so a pointer on the control's edge
			// already counts as outside.
			rect.Inflate(-3, -3);
			if (!rect.Contains(m_upDown.PointToClient(MousePosition)))
			{
				m_upDown.Visible = false;
				m_label.Visible = true;
			}
		}

		private void m_upDown_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// Parsing fails on partial input such as a lone minus sign; the catch then leaves
				// the value and the label as they were.
				decimal value = decimal.Parse(m_upDown.Text);		// throws
				// Raises ValueChanged, and so ConditionChanged, when the parsed number differs
				// from the current value.
				m_upDown.Value = value;
				m_label.Text = m_upDown.Text;
			}
			catch {}
		}

		private void m_upDown_MouseLeave(object sender, EventArgs e)
		{
			Rectangle rect = m_upDown.DisplayRectangle;
			rect.Inflate(-3, -3);
			if (!rect.Contains(m_upDown.PointToClient(MousePosition)))
			{
				m_upDown.Visible = false;
				m_label.Visible = true;
				m_label.Focus();
			}
		}

		private void m_label_MouseEnter(object sender, EventArgs e)
		{
			m_label.Visible = false;
			m_upDown.Visible = true;
			m_upDown.Focus();
		}

		private void m_upDown_ValueChanged(object sender, EventArgs e)
		{
			OnConditionChanged(ConditionChangedEventArgs.Empty);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			Rectangle rect = this.DisplayRectangle;
			rect.Inflate(-3, -3);
			if (!rect.Contains(PointToClient(MousePosition)))
			{
				m_label.Visible = true;
				m_upDown.Visible = false;
			}
			base.OnMouseLeave(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) 
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_label = new System.Windows.Forms.Label();
			this.m_upDown = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.m_upDown)).BeginInit();
			this.SuspendLayout();

			this.m_label.Location = new System.Drawing.Point(5, 4);
			this.m_label.Margin = new System.Windows.Forms.Padding(0);
			this.m_label.Name = "m_label";
			this.m_label.Size = new System.Drawing.Size(110, 14);
			this.m_label.TabIndex = 1;

			this.m_upDown.Location = new System.Drawing.Point(2, 2);
			this.m_upDown.Margin = new System.Windows.Forms.Padding(0);
			this.m_upDown.Name = "m_upDown";
			this.m_upDown.Size = new System.Drawing.Size(118, 20);
			this.m_upDown.Maximum = new decimal(new int[] { -1, -1, -1, 0 });
			this.m_upDown.TabIndex = 0;
			this.m_upDown.ValueChanged += new System.EventHandler(this.m_upDown_ValueChanged);
			
			this.Controls.Add(this.m_label);
			this.Controls.Add(this.m_upDown);
			this.Margin = new System.Windows.Forms.Padding(0);
			this.Name = "NumericConditionEditor";
			this.Padding = new System.Windows.Forms.Padding(2);
			this.Size = new System.Drawing.Size(124, 30);
			((System.ComponentModel.ISupportInitialize)(this.m_upDown)).EndInit();
			this.ResumeLayout(false);
		}

		public double Value
		{
			get { return (double)m_upDown.Value; }
			set { m_upDown.Value = (decimal)value; }
		}

		protected override void DataFieldSet()
		{
			base.DataFieldSet();
			// Assumes the data field is a NumericDataField; the cast throws for any other type.
			m_upDown.DecimalPlaces = ((NumericDataField)DataField).Precision;
		}

		protected override void CopyValuesProtected(ConditionEditorBase editor)
		{
			NumericConditionEditor condition = editor as NumericConditionEditor;
			// Values are copied only from another numeric editor; any other editor type is
			// ignored.
			if (condition != null)
			{
				this.Value = condition.Value;
			}
		}
	}
}
