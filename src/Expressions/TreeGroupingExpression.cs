namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines the form in which a grouping hands its expression to a data provider.
	/// </summary>
	public interface IGroupingExpression
	{
	}

	/// <summary>
	/// A grouping expression given as an operand tree; the tree and its persistence are shared
	/// with the sorting expressions.
	/// </summary>
	public class TreeGroupingExpression : TreeSortingExpressionBase, IGroupingExpression
	{
	}
}
