/*
 * Edits a TimeSpan condition value through a TimeSpanEditUserControl that stays hidden behind a
 * label showing its formatted text until the pointer enters the label. The constructor hides the
 * picker, copies its text into the label and hooks mouse-leave on this control. It also hooks the
 * picker and its nested children through subscribe, so leaving any of them can restore the label.
 * Text changes refresh the label; value changes also raise the condition-changed notification. A
 * data field with a non-empty Format overrides the display format set in InitializeComponent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using SysaVo.WinForms.Internal.UI;


namespace SysaVo.WinForms.Data.Internal
{
	/// <exclude/>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class TimeSpanConditionEditor : ConditionEditorBase
	{
		IContainer m_winFormsComponents = null;
		TimeSpanEditUserControl m_timeSpanPicker;
		Label m_label;

		public TimeSpanConditionEditor()
		{
			InitializeComponent();
			// The picker starts hidden and the label shows its initial text.
			m_timeSpanPicker.Visible = false;
			m_label.Text = m_timeSpanPicker.Text;
			m_label.MouseEnter += new EventHandler(onLabelMouseEnter);
			m_timeSpanPicker.TextChanged += new EventHandler(onTimeSpanPickerTextChanged);
			m_timeSpanPicker.LostFocus += new EventHandler(onTimeSpanPickerLostFocus);
			// subscribe walks the children present now, so controls added to the picker later get
			// no MouseLeave handler.
			subscribe(m_timeSpanPicker);
			MouseLeave += new EventHandler(onMyMouseLeave);
		}

		/// <summary>
		/// Losing focus always brings back the label, whatever the current value.
		/// </summary>
		void onTimeSpanPickerLostFocus(object sender, EventArgs e)
		{
			m_timeSpanPicker.Visible = false;
			m_label.Visible = true;
		}

		void subscribe(Control ctrl)
		{
			ctrl.MouseLeave += new EventHandler(onMyMouseLeave);
			foreach (Control childCtrl in ctrl.Controls)
				subscribe(childCtrl);
		}

		void onMyMouseLeave(object sender, EventArgs e)
		{
			Rectangle rect = DisplayRectangle;
			// A 2-pixel inset lets a pointer that only moved between nested children stay inside,
			// so the picker remains open.
			rect.Inflate(-2, -2);
			if (rect.Contains(PointToClient(MousePosition)))
				return;
			m_timeSpanPicker.Visible = false;
			m_label.Visible = true;
			m_label.Focus();
		}

		void onLabelMouseEnter(object sender, EventArgs e)
		{
			m_label.Visible = false;
			m_timeSpanPicker.Visible = true;
			m_timeSpanPicker.Focus();
		}

		void onTimeSpanPickerTextChanged(object sender, EventArgs e)
		{
			m_label.Text = m_timeSpanPicker.Text;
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
			this.m_timeSpanPicker = new TimeSpanEditUserControl();
			this.m_label = new Label();
			this.SuspendLayout();
			this.m_timeSpanPicker.Format = "d 'days' h:m:s f 'ms'";
			this.m_timeSpanPicker.Location = new Point(2, 2);
			this.m_timeSpanPicker.Margin = new Padding(0);
			this.m_timeSpanPicker.MaxValue = System.TimeSpan.Parse("10675199.02:48:05.4775807");
			this.m_timeSpanPicker.MinValue = System.TimeSpan.Parse("00:00:00");
			this.m_timeSpanPicker.Name = "m_timeSpanPicker";
			this.m_timeSpanPicker.Size = new Size(154, 26);
			this.m_timeSpanPicker.TabIndex = 0;
			this.m_timeSpanPicker.Value = System.TimeSpan.Parse("00:00:00");
			this.m_timeSpanPicker.ValueChanged += new EventHandler(onTimeSpanPickerValueChanged);
			this.m_label.Location = new Point(3, 8);
			this.m_label.Margin = new Padding(0);
			this.m_label.Name = "m_label";
			this.m_label.Size = new Size(136, 20);
			this.m_label.TabIndex = 1;
			this.Controls.Add(this.m_label);
			this.Controls.Add(this.m_timeSpanPicker);
			this.Margin = new Padding(0);
			this.Name = "TimeSpanConditionEditor";
			this.Padding = new Padding(2);
			this.Size = new Size(158, 30);
			this.ResumeLayout(false);
		}

		#endregion

		public TimeSpan Value
		{
			get { return m_timeSpanPicker.Value; }
			set { m_timeSpanPicker.Value = value; }
		}

		protected override void DataFieldSet()
		{
			base.DataFieldSet();
			// A null field or an empty format keeps the previous format.
			if (DataField != null && !string.IsNullOrEmpty(DataField.Format))
				m_timeSpanPicker.Format = DataField.Format;
		}

		protected override void CopyValuesProtected(ConditionEditorBase editor)
		{
			TimeSpanConditionEditor sourceEditor = editor as TimeSpanConditionEditor;
			// An editor of another type leaves Value unchanged.
			if (sourceEditor != null)
				Value = sourceEditor.Value;
		}

		void onTimeSpanPickerValueChanged(object sender, EventArgs e)
		{
			// Repeats the TextChanged refresh so the label matches the new value; only this
			// handler raises the condition change.
			m_label.Text = m_timeSpanPicker.Text;
			OnConditionChanged(ConditionChangedEventArgs.Empty);
		}
	}
}
