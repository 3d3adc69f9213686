namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines a filtering condition represented by an operand tree.
	/// </summary>
	public interface ITreeFilteringCondition : IFilteringCondition
	{
		/// <summary>
		/// Gets the operand tree of the condition.
		/// </summary>
		IOperand<bool> Tree
		{
			// The root of the tree, which must evaluate to bool for each row.
			get;
		}
	}
}
