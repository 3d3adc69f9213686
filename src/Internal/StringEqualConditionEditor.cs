namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Represents the provider of the <see cref="DataField"/> filtering condition which checks whether the <see cref="DataField"/> equals a certain value.
	/// </summary>
	internal class StringEqualConditionEditor : StringConditionEditor<ConditionEditorBase.EqualFilteringCondition<string>>
	{
		/// <summary>
		/// The same display text is used for both text and time-span equality editors.
		/// </summary>
		public override string DisplayString
		{
			get { return Resources.FilterConditionEqual; }
		}
	}
}
