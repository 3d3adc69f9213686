using System;

namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// A common interface for sorting expressions performed by a data transformer, if any,
	/// involving <see cref="IDataAnalysisTransformer"/> objects.
	/// </summary>
	/// <seealso cref="DataField.SortValueExpression"/>
	public interface IDataFieldSortingExpression
	{
		/// <summary>
		/// Evaluates sorting expression.
		/// </summary>
		/// <param name="value">
		/// The value in the data field being sorted (as the 
		/// sorting expression is defined by the user).
		/// </param>
		/// <param name="dataField">
		/// The <see cref="DataField"/> the expression is applied to.
		/// </param>
		/// <returns>
		/// Result of the sorting expression.
		/// </returns>
		IComparable Evaluate(object value, DataField dataField);
	}
}
