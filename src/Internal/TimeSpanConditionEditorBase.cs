using System;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Represents the provider of tree filtering condition for the data field of the <see cref="TimeSpan"/> type.
	/// </summary>
	/// <typeparam name="T">The type of filtering condition, which time span comparison logic if used.</typeparam>
	internal abstract class TimeSpanConditionEditorBase<T> : TimeSpanConditionEditor
		where T : TypedTreeFieldFilteringCondition<TimeSpan>, new()
	{
		protected override ITreeFieldFilteringCondition CreateCondition()
		{
			// A new condition is created per call from the editor's current field and value, so
			// the editor's later edits never reach earlier results.
			var item = new T();

			item.DataField = DataField;
			item.Value = Value;

			return item;
		}

		protected sealed override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
		{
			// Conditions not of type T are rejected with false and leave the editor's Value
			// unchanged.
			var item = condition as T;

			if (item != null)
			{
				Value = item.Value;
			}

			return item != null;
		}
	}
}
