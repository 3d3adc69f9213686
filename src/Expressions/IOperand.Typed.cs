using System;

namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines a common interface for operand expressions by simulating generics.
	/// </summary>
	/// <typeparam name="T">
	/// Type of the expression result.
	/// </typeparam>
	public interface IOperand<T>:IOperand
	{
		/// <summary>
		/// Gets result of the expression rounded to the operand type.
		/// </summary>
		/// <param name="dataRow">
		/// A data row for which the value of the expression is calculated.
		/// </param>
		/// <returns>
		/// Result of the expression.
		/// </returns>
		T GetTypedValue(object dataRow);
	}
}
