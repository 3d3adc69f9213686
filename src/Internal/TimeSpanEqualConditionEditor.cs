/*
 * Supplies the TimeSpan equality condition; the base class builds and reads back
 * EqualFilteringCondition<TimeSpan> instances.
 */
using System.ComponentModel;

namespace SysaVo.WinForms.Data.Internal
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class TimeSpanEqualConditionEditor : TimeSpanConditionEditorBase<ConditionEditorBase.EqualFilteringCondition<System.TimeSpan>>
	{
		public override string DisplayString
		{
			// Uses the same caption resource as the string equality editor.
			get { return Resources.FilterConditionEqual; }
		}
	}
}
