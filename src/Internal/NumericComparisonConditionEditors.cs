/*
 * Declares five editors for numeric comparisons: not equal, greater than, greater than or equal,
 * less than and less than or equal. Each one ties TypedNumericConditionEditor to the matching
 * generic condition over double and supplies only its display label.
 */
using System.ComponentModel;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// EditorBrowsableState.Never hides the class from editor member lists; it has no effect on
	/// run-time behaviour.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class NotEqualConditionEditor4 : TypedNumericConditionEditor<ConditionEditorBase.NotEqualCondition<double>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionNotEqual; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class GreaterThanConditionEditor3 : TypedNumericConditionEditor<ConditionEditorBase.GreaterThanCondition<double>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionGreaterThan; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class GreaterThanEqualConditionEditor3 : TypedNumericConditionEditor<ConditionEditorBase.GreaterThanOrEqualCondition<double>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionGreaterThanEqual; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class LessThanConditionEditor3 : TypedNumericConditionEditor<ConditionEditorBase.LessThanCondition<double>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionLessThan; }
		}
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class LessThanEqualConditionEditor4 : TypedNumericConditionEditor<ConditionEditorBase.LessThanOrEqualCondition<double>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionLessThanEqual; }
		}
	}
}
