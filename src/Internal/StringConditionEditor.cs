/*
 * Edits a string condition value through a text box that is swapped for a label whenever the value
 * is non-empty and the pointer or focus has left. Hovering the label reveals and focuses the text
 * box. Losing focus, leaving the text box, or leaving the control's inner area calls shareValue to
 * choose which one shows. Each text change copies the text to the label and raises the
 * condition-changed notification.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace SysaVo.WinForms.Data.Internal
{
	/// <exclude/>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class StringConditionEditor : ConditionEditorBase
	{
		IContainer m_winFormsComponents = null;
		TextBox m_textBox;
		Label m_label;

		internal StringConditionEditor()
		{
			InitializeComponent();
			shareValue();
			m_label.MouseEnter += new EventHandler(onLabelMouseEnter);
			m_textBox.MouseLeave += new EventHandler(onTextBoxMouseLeave);
			m_textBox.LostFocus += new EventHandler(onTextBoxLostFocus);
		}

		void shareValue()
		{
			// An empty value keeps the text box visible so there is something to type into;
			// otherwise the label shows the text.
			bool value = string.IsNullOrEmpty(Value);
			m_textBox.Visible = value;
			m_label.Visible = !value;
		}

		void onLabelMouseEnter(object sender, EventArgs e)
		{
			m_label.Visible = false;
			m_textBox.Visible = true;
			m_textBox.Focus();
			// Puts the caret after the last character instead of selecting the whole text.
			m_textBox.SelectionStart = m_textBox.Text.Length;
		}

		void onTextBoxLostFocus(object sender, EventArgs e)
		{
			shareValue();
		}

		void onTextBoxMouseLeave(object sender, EventArgs e)
		{
			shareValue();
			m_label.Focus();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			Rectangle rect = DisplayRectangle;
			// Insetting by 3 pixels per side means moving onto the child text box does not count
			// as leaving, since that also fires MouseLeave here.
			rect.Inflate(-3, -3);
			if (!rect.Contains(PointToClient(MousePosition)))
				shareValue();
		}

		void onTextChanged(object sender, EventArgs e)
		{
			// Keeps the label current for when shareValue swaps it back in.
			m_label.Text = Value;
			OnConditionChanged(ConditionChangedEventArgs.Empty);
		}

		/// <summary>
		/// Освобождает ресурсы, занятые этим компонентом.
		/// </summary>
		/// <param name="disposing">La valeur true si les ressources gérées doivent être supprimées, sinon la valeur false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && m_winFormsComponents != null)
				m_winFormsComponents.Dispose();
			base.Dispose(disposing);
		}

		#region Code généré par le Concepteur de composants

		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		void InitializeComponent()
		{
			this.m_textBox = new TextBox();
			this.m_label = new Label();
			this.SuspendLayout();
			this.m_textBox.Location = new Point(1, 1);
			this.m_textBox.Margin = new Padding(0);
			this.m_textBox.Name = "m_textBox";
			this.m_textBox.Size = new Size(118, 20);
			this.m_textBox.TabIndex = 0;
			this.m_textBox.TextChanged += new EventHandler(onTextChanged);
			this.m_label.Location = new Point(4, 3);
			this.m_label.Margin = new Padding(0);
			this.m_label.Name = "m_label";
			this.m_label.Size = new Size(112, 16);
			this.m_label.TabIndex = 1;
			this.Controls.Add(this.m_label);
			this.Controls.Add(this.m_textBox);
			this.Margin = new Padding(0);
			this.Name = "StringConditionEditor";
			this.Padding = new Padding(1);
			this.Size = new Size(120, 22);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		public string Value
		{
			get { return m_textBox.Text; }
			set { m_textBox.Text = value; }
		}

		protected override void CopyValuesProtected(ConditionEditorBase editor)
		{
			StringConditionEditor sourceEditor = editor as StringConditionEditor;
			// An editor of another type is ignored and the value stays unchanged.
			if (sourceEditor != null)
				Value = sourceEditor.Value;
		}
	}
}
