/*
 * A WinForms control with two radio buttons that sets an equality filter on a boolean field to
 * true or false. Checking either button raises the base class's condition-changed notification.
 * CreateCondition builds the condition from the true button's state, SetConditionProtected loads a
 * condition back into the buttons, and CopyValuesProtected mirrors another editor of this type.
 */
#region Usings

using System;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Expressions;

#endregion

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>This class is internal to SysaVo and should not be used externally.</summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	[System.ComponentModel.ToolboxItem(false)]
	public class BooleanEqualEditor : ConditionEditorBase
	{
		#region Construction and Destruction

		public BooleanEqualEditor()
		{
			InitializeComponent();
			// Runs after InitializeComponent, which creates the radio buttons and gives them
			// literal "True"/"False" texts that these resource texts then replace.
			ApplyResourceTexts();
			Immediate = true;
		}

		#endregion

		#region Methods

		private void ApplyResourceTexts()
		{
			this.m_falseRadio.Text = Resources.BooleanFilterOptionFalse;
			m_trueRadio.Text = Resources.BooleanFilterOptionTrue;
		}

		/// <summary>
		/// Checking one radio button unchecks the other, and both fire CheckedChanged, so one click
		/// raises the condition-changed notification twice.
		/// </summary>
		private void OnFalseRadioCheckedChanged(object sender, EventArgs e)
		{
			OnConditionChanged(ConditionChangedEventArgs.Empty);
		}

		private void OnTrueRadioCheckedChanged(object sender, EventArgs e)
		{
			OnConditionChanged(ConditionChangedEventArgs.Empty);
		}

		protected override void CopyValuesProtected(ConditionEditorBase editor)
		{
			BooleanEqualEditor e = editor as BooleanEqualEditor;
			if (e != null)
			{
				// Only the source's true button is read and the false button gets the opposite. If
				// the source had neither button checked, this editor ends with False checked.
				bool flag = e.m_trueRadio.Checked;
				m_trueRadio.Checked = flag;
				this.m_falseRadio.Checked = !flag;
			}
		}

		protected override ITreeFieldFilteringCondition CreateCondition()
		{
			// Value comes only from the true button, so it is false whenever True is unchecked,
			// including when neither button is checked.
			return new BooleanFilteringCondition { 
				DataField = this.DataField,
				Value = m_trueRadio.Checked
			};
		}

		protected override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
		{
			// Any EqualFilteringCondition<bool> is accepted, not just BooleanFilteringCondition.
			// For any other type the buttons stay as they are and false is returned.
			EqualFilteringCondition<bool> c = condition as EqualFilteringCondition<bool>;

			if (c != null)
			{
				if (c.Value == true)
					this.m_trueRadio.Checked = true;
				else
					this.m_falseRadio.Checked = true;
			}
			return c != null;
		}

		#endregion

		#region ConditionEditorBase members

		public override string DisplayString
		{
			get { return Resources.FilterConditionEqual; }
		}

		#endregion

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.m_trueRadio = new System.Windows.Forms.RadioButton();
			this.m_falseRadio = new System.Windows.Forms.RadioButton();
			this.SuspendLayout();

			this.m_trueRadio.AutoSize = true;
			this.m_trueRadio.Location = new System.Drawing.Point(6, 4);
			this.m_trueRadio.Name = "m_trueRadio";
			this.m_trueRadio.Size = new System.Drawing.Size(47, 17);
			this.m_trueRadio.TabIndex = 1;
			this.m_trueRadio.TabStop = true;
			this.m_trueRadio.Text = "True";
			this.m_trueRadio.UseVisualStyleBackColor = true;
			this.m_trueRadio.CheckedChanged += new System.EventHandler(this.OnTrueRadioCheckedChanged);

			this.m_falseRadio.AutoSize = true;
			this.m_falseRadio.Location = new System.Drawing.Point(6, 27);
			this.m_falseRadio.Name = "m_falseRadio";
			this.m_falseRadio.Size = new System.Drawing.Size(50, 17);
			this.m_falseRadio.TabIndex = 2;
			this.m_falseRadio.TabStop = true;
			this.m_falseRadio.Text = "False";
			this.m_falseRadio.UseVisualStyleBackColor = true;
			this.m_falseRadio.CheckedChanged += new System.EventHandler(this.OnFalseRadioCheckedChanged);

			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.m_falseRadio);
			this.Controls.Add(this.m_trueRadio);
			this.Name = "BooleanEqualEditor";
			this.Size = new System.Drawing.Size(59, 47);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region __objects

		private System.Windows.Forms.RadioButton m_trueRadio;
		private System.Windows.Forms.RadioButton m_falseRadio;

		#endregion

		internal class BooleanFilteringCondition : EqualFilteringCondition<bool> { }
	}
}
