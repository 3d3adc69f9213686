using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Defines data analysis transformer functionality.
	/// </summary>
	public interface IDataAnalysisTransformer : IDataTransformer
	{
		/// <summary>
		/// Gets a collection of data fields forming sorting expression or sets a collection of data fields to form a sorting expression. 
		/// </summary>
		DataFieldCollection Sorting { get; }
		
		/// <summary>
		/// Gets a collection of data fields forming group expression or sets a collection of data fields to form a grouping expression.
		/// </summary>
		DataFieldCollection Grouping { get; }
		
		/// <summary>
		/// Gets a collection of data fields forming pivoting expression or sets a collection of data fields to form a pivoting expression. 
		/// </summary>
		DataFieldCollection Pivoting { get; }
		
		/// <summary>
		/// Gets or sets the sorting expression.
		/// </summary>
		ISortingExpression SortingExpression { get; set; }
		
		/// <summary>
		/// Gets or sets the filter expression.
		/// </summary>
		IFilteringCondition ItemsFilter { get; set; }
		
		/// <summary>
		/// Gets or sets the group level filter expression.
		/// </summary>
		IFilteringCondition GroupsFilter { get; set; }
		
		/// <summary>
		/// Gets or sets the filter expression used to show or not to show the top N threshold group (the row with "others" in the title at the Top N setting).
		/// </summary>
		IFilteringCondition ThresholdGroupFilter { get; set; }
	
		/// <summary>
		/// Resolves fields so that all fields the expressions references are linked to the data transformer. 
		/// </summary>
		/// <param name="fields">A DataFieldCollection that the fields referenced in the expressions are added to. This collection should belong to the data transformer.</param>
		void ResolveReferences(DataFieldCollection fields);
				
		/// <summary>
		/// Gets or sets a title of the other group.
		/// </summary>
		string ThresholdGroupTitle { get; set; }
		
		/// <summary>
		/// Gets or sets the number of groups to be obtained from the data source.
		/// </summary>
		int Top { get; set; }
				
		/// <summary>
		/// (EXPERIMENTAL) wrapped by controls to enable ui for setting grouping, sorting pivoting.
		/// </summary>
		bool EnableUI { get; set; }
	}
}
