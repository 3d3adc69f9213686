using System;

namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines the interface for formatting operand trees used by the SysaVo.WinForms.Data.Expressions assembly.
	/// </summary>
	/// <typeparam name="TNode">
	/// The type used to represent nodes of the tree.
	/// </typeparam>
	public interface IFormatter<TNode>
	{
		/// <summary>
		/// Formats a value of string type.
		/// </summary>
		/// <param name="value">
		/// The value to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given value.
		/// </returns>
		TNode  Format(string value);
		
		/// <summary>
		/// Formats a value of double type.
		/// </summary>
		/// <param name="value">
		/// The value to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given value.
		/// </returns>
		TNode  Format(double?value);
		
		/// <summary>
		/// Formats a value of bool type.
		/// </summary>
		/// <param name="value">
		/// The value to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given value.
		/// </returns>
		TNode  Format(bool?value);
		
		/// <summary>
		/// Formats a value of DateTime type.
		/// </summary>
		/// <param name="value">
		/// The value to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given value.
		/// </returns>
		TNode  Format(DateTime?value);
		
		/// <summary>
		/// Formats a value of TimeSpan type.
		/// </summary>
		/// <param name="value">
		/// The value to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given value.
		/// </returns>
		TNode  Format(TimeSpan?value);
		
		/// <summary>
		/// Formats an operand.
		/// </summary>
		/// <param name="operand">
		/// The operand to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given operand.
		/// </returns>
		TNode  Format(IOperand operand);
		
		/// <summary>
		/// Formats an operation.
		/// </summary>
		/// <param name="operation">
		/// The operation to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given operation.
		/// </returns>
		TNode Format(OperationBase operation);

		/// <summary>
		/// Formats a leaf operand.
		/// </summary>
		/// <param name="leaf">
		/// The leaf operand to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given leaf operand.
		/// </returns>
		TNode Format(ILeafOperand leaf);

		/// <summary>
		/// Formats a filter condition.
		/// </summary>
		/// <typeparam name="T">
		/// Value type of the field being filtered.
		/// </typeparam>
		/// <param name="condition">
		/// The condition to format.
		/// </param>
		/// <returns>
		/// A tree node representing the given filter condition.
		/// </returns>
		TNode Format<T>(Condition<T> condition)
			where T:IComparable;
	}
}
