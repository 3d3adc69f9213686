/*
 * Computes a sort key for one data field by running the inherited operand tree against a
 * collection that holds only that field.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	using System;

	public class TreeDataFieldSortingExpression : TreeSortingExpressionBase, IDataFieldSortingExpression
	{
		IComparable IDataFieldSortingExpression.Evaluate(object dataRow, DataField dataField)
		{
			// With no tree, every row gets the same boxed 0 key.
			if (Tree == null)
				return 0;

			DataFieldCollection dataFields = new DataFieldCollection();
			dataFields.Add(dataField);
			Tree.UpdateDataFields(dataFields);

			return (IComparable)Tree.GetValue(dataRow);
		}
	}
}
