using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Base of the date/time comparison editors: a date-level drop-down and a date picker whose
	/// format follows the chosen level.
	/// </summary>
	[ToolboxItem(false), EditorBrowsable(EditorBrowsableState.Never)]
	internal abstract class FieldConditionBase : ConditionEditorBase
	{
		private DateTimeLevelDropDown m_levelDropDown;
		private DateTimePicker m_picker;
		private VariableDateTime m_value;
		private bool m_settingValue;

		protected FieldConditionBase()
		{
			m_levelDropDown = new DateTimeLevelDropDown();
			m_picker = new DateTimePicker();
			SuspendLayout();
			m_levelDropDown.Location = new Point(0, 0);
			m_levelDropDown.Margin = new Padding(0);
			m_levelDropDown.Size = new Size(90, 23);
			m_levelDropDown.LevelChanged += new EventHandler(OnLevelChanged);
			m_picker.Location = new Point(92, 1);
			m_picker.Margin = new Padding(0);
			m_picker.Size = new Size(118, 20);
			m_picker.ValueChanged += new EventHandler(OnPickerValueChanged);
			Controls.Add(m_levelDropDown);
			Controls.Add(m_picker);
			Margin = new Padding(0);
			Size = new Size(210, 23);
			ResumeLayout(false);
			SetValue(DateTime.Today);
		}

		/// <summary>
		/// The value as entered: a fixed date from the picker or a relative date taken from a condition.
		/// </summary>
		public VariableDateTime Value
		{
			get { return m_value; }
			set { SetValue(value); }
		}

		/// <summary>
		/// The value the condition is built with: at Day level a fixed date loses its time of day.
		/// </summary>
		protected VariableDateTime InternalValue
		{
			get
			{
				if (Level == DateTimeLevel.Day && m_value.DateType == VariableDateTimeLeaf.VariableDateType.Fixed)
					return m_value.FixedDate.Date;
				return m_value;
			}
		}

		public DateTimeLevel Level
		{
			get { return m_levelDropDown.GetSelectedLevel(); }
			set { SetLevel(value); }
		}

		public void SetValue(VariableDateTime value)
		{
			m_value = value;
			m_settingValue = true;
			m_picker.Value = value;
			m_settingValue = false;
			OnConditionChanged(ConditionChangedEventArgs.Empty);
		}

		public void SetLevel(DateTimeLevel level)
		{
			m_levelDropDown.SetSelectedLevel(level);
		}

		protected override void DataFieldSet()
		{
			base.DataFieldSet();
			m_levelDropDown.SetDataField((DateTimeDataField)DataField);
			// The picker takes its format from the selected level, so it is registered once the
			// drop-down holds the field's levels.
			if (!m_levelDropDown.GetDateTimePickers().Contains(m_picker))
				m_levelDropDown.GetDateTimePickers().Add(m_picker);
		}

		protected override void CopyValuesProtected(ConditionEditorBase editor)
		{
			FieldConditionBase source = editor as FieldConditionBase;
			if (source != null)
			{
				SetLevel(source.Level);
				SetValue(source.Value);
			}
		}

		private void OnLevelChanged(object sender, EventArgs e)
		{
			OnConditionChanged(ConditionChangedEventArgs.Empty);
		}

		private void OnPickerValueChanged(object sender, EventArgs e)
		{
			if (!m_settingValue)
			{
				m_value = m_picker.Value;
				OnConditionChanged(ConditionChangedEventArgs.Empty);
			}
		}
	}
}
