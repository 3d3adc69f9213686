namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Represents the provider of tree filtering condition for the data field of a <see cref="String"/> type.
	/// </summary>
	/// <typeparam name="T">The type of filtering condition, which string comparison logic if used.</typeparam>
	public abstract class StringConditionEditor<T> : StringConditionEditor
		where T : TypedTreeFieldFilteringCondition<string>, new()
	{
		protected override ITreeFieldFilteringCondition CreateCondition()
		{
			// A fresh condition is built on every call, carrying the editor's current field and
			// value, so later edits in the editor do not alter conditions already handed out.
			var item = new T();

			item.DataField = DataField;
			item.Value = Value;

			return item;
		}

		protected sealed override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
		{
			// Only a condition of exactly the type T is accepted; any other condition leaves Value
			// untouched and reports false.
			var item = condition as T;

			if (item != null)
			{
				Value = item.Value;
			}

			return item != null;
		}
	}
}
