namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines a common interface for leaf operands.
	/// </summary>
	public interface ILeafOperand : IOperand
	{
		/// <summary>
		/// Gets the data field the operand is related to.
		/// </summary>
		DataField DataField
		{
			// The field a column reference reads from.
			get;
		}
		
		/// <summary>
		/// Gets a value of the object when the operand is a constant.
		/// </summary>
		object Value
		{
			// Meaningful when the operand is a constant.
			get;
		}
	}
}
