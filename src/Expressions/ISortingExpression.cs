using System;

namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines a common interface for sorting expressions.
	/// </summary>
	public interface ISortingExpression
	{
		/// <summary>
		/// Evaluates the sorting expression of the data record.
		/// </summary>
		/// <param name="dataRow">
		/// The data row for which the sorting value should be evaluated.
		/// </param>
		/// <param name="dataFields">
		/// A collection of data fields providing descriptive information for each column in the data row.
		/// </param>
		/// <returns>
		/// Sorting value of the data row.
		/// </returns>
		IComparable Evaluate(object dataRow, DataFieldCollection dataFields);
	}
}
