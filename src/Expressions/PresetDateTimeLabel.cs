/*
 * Wraps a PresetVariableDateTimes value for display: ToString2 uses the value's name as a key into
 * the resources for Resources.Culture, and gets null when no resource matches.
 */
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Expressions
{
	internal class PresetDateTimeLabel
	{
		private PresetVariableDateTimes presetValue;
		public PresetVariableDateTimes Value
		{
			get
			{
				return presetValue;
			}
			set
			{
				presetValue = value;
			}
		}
		public static PresetDateTimeLabel Create(PresetVariableDateTimes value)
		{
			PresetDateTimeLabel label = new PresetDateTimeLabel();
			label.Value = value;
			return label;
		}
		public virtual string ToString2()
		{
			return Resources.ResourceManager.GetString(Value.ToString(), Resources.Culture);
		}
	}
}
