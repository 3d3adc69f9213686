/*
 * Wraps a caller-supplied delegate as a filtering condition: each row passes or fails by what the
 * delegate returns for that row and the field collection.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	using System;
	using SysaVo.WinForms.Internal;

	public class DelegateFilteringCondition : IFilteringCondition
	{
		public delegate bool FilteringDelegate(object dataRow, DataFieldCollection dataFields);

		private FilteringDelegate filteringDelegate;

		private DelegateFilteringCondition()
		{
		}

		public DelegateFilteringCondition(FilteringDelegate del)
		{
			this.Delegate = del;
		}

		bool IFilteringCondition.Evaluate(object dataRow, DataFieldCollection dataFields)
		{
			// Delegate must be set before this runs; a null delegate makes the call throw.
			return this.Delegate.Invoke(dataRow, dataFields);
		}

		public FilteringDelegate Delegate
		{
			get {return this.filteringDelegate;}
			set {this.filteringDelegate = value;}
		}
	}
}
