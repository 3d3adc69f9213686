using System;
using System.Collections.Generic;

namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines a common interface for operand expressions.
	/// </summary>
	public interface IOperand
	{
		/// <summary>
		/// Gets the child operands.
		/// </summary>
		IOperand[] Children
		{
			// The operands this node evaluates. Leaves have none.
			get;
		}

		/// <summary>
		/// Gets or sets the parent operand.
		/// </summary>
		IOperand Parent
		{
			// Settable so that tree edits such as AddChild and ReplaceChild can relink the node.
			get;
			set;
		}

		/// <summary>
		/// Gets the identifier of the operand.
		/// </summary>
		string ID
		{
			// Used to identify the operand kind when formatting or parsing expressions.
			get;
		}

		/// <summary>
		/// Formats the operand with the given formatter.
		/// </summary>
		T Format<T>(IFormatter<T> formatter);

		/// <summary>
		/// Gets result of the expression for the data row.
		/// </summary>
		IComparable GetValue(object dataRow);

		/// <summary>
		/// Removes a child operand.
		/// </summary>
		void RemoveChild(IOperand child);

		/// <summary>
		/// Adds a child operand.
		/// </summary>
		void AddChild(IOperand child);

		/// <summary>
		/// Replaces a child operand.
		/// </summary>
		void ReplaceChild(IOperand oldChild, IOperand newChild);

		/// <summary>
		/// Indicates if the operand refers to the data field.
		/// </summary>
		bool ContainsDataField(DataField field);

		/// <summary>
		/// Gets the data fields the operand refers to.
		/// </summary>
		IList<DataField> GetDataFields();

		/// <summary>
		/// Updates the data fields the operand refers to.
		/// </summary>
		void UpdateDataFields(DataFieldCollection dataFields);
	}
}
