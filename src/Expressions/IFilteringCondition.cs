namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines a common interface for a filtering condition object used by the SysaVo.WinForms.Data.Expressions assembly.
	/// </summary>
	public interface IFilteringCondition
	{
		/// <summary>
		/// Evaluates result of the condition with respect to the data row.
		/// </summary>
		/// <param name="dataRow">
		/// The data row to evaluate.
		/// </param>
		/// <param name="dataFields">
		/// A collection of data fields providing descriptive information for each column in the data row.
		/// </param>
		/// <returns>
		/// True if the row matches the condition otherwise false.
		/// </returns>
		bool Evaluate(object dataRow, DataFieldCollection dataFields);
	}
}
