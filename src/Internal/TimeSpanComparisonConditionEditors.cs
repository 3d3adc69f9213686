/*
 * Declares five editors for TimeSpan comparisons: not equal, less than, less than or equal,
 * greater than and greater than or equal. Each one passes the matching generic condition over
 * TimeSpan to TimeSpanConditionEditorBase and adds only the resource string shown as its label.
 */
using System.ComponentModel;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// The generic condition type argument alone sets which comparison is applied; editing comes
	/// from the base class.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class NotEqualConditionEditor2 : TimeSpanConditionEditorBase<ConditionEditorBase.NotEqualCondition<System.TimeSpan>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionNotEqual; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class LessThanConditionEditor2 : TimeSpanConditionEditorBase<ConditionEditorBase.LessThanCondition<System.TimeSpan>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionLessThan; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class LessThanEqualConditionEditor2 : TimeSpanConditionEditorBase<ConditionEditorBase.LessThanOrEqualCondition<System.TimeSpan>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionLessThanEqual; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class GreaterThanConditionEditor2 : TimeSpanConditionEditorBase<ConditionEditorBase.GreaterThanCondition<System.TimeSpan>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionGreaterThan; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class GreaterThanEqualConditionEditor2 : TimeSpanConditionEditorBase<ConditionEditorBase.GreaterThanOrEqualCondition<System.TimeSpan>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionGreaterThanEqual; }
		}
	}
}
