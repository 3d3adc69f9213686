/*
 * Each row's sort key is the inherited tree's value against the given field collection, or a boxed
 * 0 when no tree is set.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	using System;

	public class TreeSortingExpression : TreeSortingExpressionBase, ISortingExpression
	{
		IComparable ISortingExpression.Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			if (Tree == null)
				return 0;

			Tree.UpdateDataFields(dataFields);
			return (IComparable)Tree.GetValue(dataRow);
		}
	}
}
