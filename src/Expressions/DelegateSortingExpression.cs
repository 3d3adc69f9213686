/*
 * Wraps a caller-supplied delegate as a sorting expression, so each row's sort key is whatever
 * IComparable the delegate returns for that row and the field collection.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	using System;

	public class DelegateSortingExpression : ISortingExpression
	{
		public delegate IComparable SortingDelegate(object dataRow, DataFieldCollection dataFields);

		private SortingDelegate operationDelegate;

		private DelegateSortingExpression()
		{
		}

		public DelegateSortingExpression(SortingDelegate del)
		{
			this.Delegate = del;
		}

		IComparable ISortingExpression.Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			// A null Delegate makes this call throw.
			return this.Delegate.Invoke(dataRow, dataFields);
		}

		public SortingDelegate Delegate
		{
			get {return this.operationDelegate;}
			set {this.operationDelegate = value;}
		}
	}
}
