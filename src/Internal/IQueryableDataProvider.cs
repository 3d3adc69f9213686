using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the basic contract of a provider for any SysaVo control that allows to perform 
	/// data transformations such as sorting, filtering, grouping and top-N subsetting on the data provider side.
	/// </summary>
	/// <remarks>
	/// This interfaces typically used for end-user extensibility of the controls. Most uses of the SysaVo components for .NET never have a need to work with this interface.
	/// </remarks>
	public interface IQueryableDataProvider:IDataProvider
	{
		/// <summary>
		/// Applies paging operation to the data provider.
		/// </summary>
		/// <param name="startItem">
		/// The index of the first item whose record should be retrieved from the data source.
		/// </param>
		/// <param name="count">
		/// The number of item records to be retrieved from the data source.
		/// </param>
		/// <returns>
		/// True if the data provider can perform the corresponding operation on the data source side, 
		/// false otherwise.
		/// </returns>
		/// <remarks>
		/// Descendants of the <see cref="DataTransformer"/> can track multilevel dependencies. For example, 
		/// when a data reader retrieved from a server is explicitly filtered in desktop environment (with respect to the server), 
		/// the latter filtering with the same expression will be completely ignored. However, explicit changes in sorting 
		/// or grouping will cause full data obtainment since server-side filtering does not always guarantee that sorting 
		/// will be performed correctly on the client side because the server may have a differential logic than that 
		/// is implemented in SysaVo for .NET assemblies. 
		/// <para>You may call this method before calling <see cref="ApplySorting(IIndexableEnumerable{DataField},ISortingExpression,IIndexableEnumerable{DataField})"/> when sorting must be done on the client side, but not 
		/// before <see cref="ApplyGroupping(IIndexableEnumerable{DataField},IIndexableEnumerable{DataField})"/>.</para>
		/// </remarks>
		bool ApplyPaging(int startItem, int count);

		/// <summary>
		/// Applies sorting operation to the data provider using the specified sorting expression.
		/// </summary>
		/// <param name="sortingFields">
		/// A collection of descending data fields implementing <see cref="IIndexableEnumerable{DataField}"/>
		/// interface and specifying the sorting expression.
		/// </param>
		/// <param name="sortingExpression">
		/// A dynamically generated expression for the sorting expression or <u>null</u> to use the default 
		/// sorting based on <see cref="DataField.SortValueExpression"/> properties only.
		/// </param>
		/// <param name="allFields">
		/// A collection of all data fields (this one is not represented in the <paramref name="sortingFields"/>
		/// parameter) implementing <see cref="IIndexableEnumerable{DataField}"/> interface and participating in
		/// the sorting expression.
		/// </param>
		/// <returns>
		/// True if the data provider can perform the corresponding operation on the data source side, 
		/// false otherwise.
		/// </returns>
		/// <remarks>
		/// For more details on data transformation methods invocation order, please see <see cref="ApplyPaging(int,int)"/>.
		/// </remarks>
		bool ApplySorting(IIndexableEnumerable<DataField> sortingFields, ISortingExpression sortingExpression, 
			IIndexableEnumerable<DataField> allFields);

		/// <summary>
		/// Applies grouping operation to the data provider.
		/// </summary>
		/// <param name="groupingFields">
		/// A collection of descending data fields implementing <see cref="IIndexableEnumerable{DataField}"/>
		/// interface and specifying the grouping expression.
		/// </param>
		/// <param name="allFields">
		/// A collection of all data fields (this one is not represented in the <paramref name="groupingFields"/>
		/// parameter) implementing <see cref="IIndexableEnumerable{DataField}"/> interface that can appear
		/// as a result of the grouping operation.
		/// </param>
		/// <returns>
		/// True if the data provider can perform the corresponding operation on the data source side, 
		/// false otherwise.
		/// </returns>
		/// <remarks>
		/// For more details on data transformation methods invocation order, please see <see cref="ApplyPaging(int,int)"/>.
		/// </remarks>
		bool ApplyGroupping(IIndexableEnumerable<DataField> groupingFields, IIndexableEnumerable<DataField> allFields);

		/// <summary>
		/// Applies filtering operation to data records to the data provider.
		/// </summary>
		/// <param name="filterExpression">
		/// A dynamically generated expression for the filtering criterion or <u>null</u> to clear filtering expression set by 
		/// previous call.
		/// </param>
		/// <param name="allFields">
		/// A collection of all data fields implementing <see cref="IIndexableEnumerable{DataField}"/> 
		/// interface that can appear in the filtering expression.
		/// </param>
		/// <returns>
		/// True if the data provider can perform the corresponding operation on the data source side, 
		/// false otherwise.
		/// </returns>
		/// <remarks>
		/// For more details on data transformation methods invocation order, please see <see cref="ApplyPaging(int,int)"/>.
		/// </remarks>
		bool ApplyItemLevelFiltering(IFilteringCondition filterExpression, IIndexableEnumerable<DataField> allFields);
		
		/// <summary>
		/// Applies filtering operation to data groups to the data provider.
		/// </summary>
		/// <param name="filterExpression">
		/// A dynamically generated expression for the filtering criterion or <u>null</u> to 
		/// clear filtering expression set by 
		/// previous call.
		/// </param>
		/// <param name="allFields">
		/// A collection of all data fields implementing <see cref="IIndexableEnumerable{DataField}"/> 
		/// interface that can appear in the filtering expression.
		/// </param>
		/// <returns>
		/// True if the data provider can perform the corresponding operation on the data source side, 
		/// false otherwise.
		/// </returns>
		/// <remarks>
		/// For more details on data transformation methods invocation order, please see <see cref="ApplyPaging(int,int)"/>.
		/// </remarks>
		bool ApplyGroupLevelFiltering(IFilteringCondition filterExpression, IIndexableEnumerable<DataField> allFields);
		
		/// <summary>
		/// Resets the data provider, clears any transformation operation bound to the provider.
		/// </summary>
		/// <remarks>
		/// This method cleans all transformation operations (paging, sorting, grouping and filtering) but does not 
		/// invalidate the cached data since the full data set might have been obtained  
		/// by a previous filtering operation. Use <see cref="DataSource.InvalidateFullView"/> method to invalidate
		/// the full data set on the requirement.
		/// </remarks>
		void Reset();
	}
}
