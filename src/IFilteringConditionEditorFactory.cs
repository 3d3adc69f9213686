namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Defines a factory of filtering condition editors.
	/// </summary>
	public interface IFilteringConditionEditorFactory
	{
		/// <summary>
		/// Creates a filtering condition editor for the given data field.
		/// </summary>
		SysaVo.WinForms.Data.Internal.ConditionEditorBase CreateEditor(DataField dataField);
	}
}
