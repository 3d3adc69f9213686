using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the basic contract of a updating data provider for any SysaVo control.
	/// </summary>
	/// <remarks>
	/// This interfaces typically used for end-user extensibility of the controls. Most uses of the SysaVo components for .NET never have a need to work with this interface.
	/// </remarks>
	public interface IUpdateableDataProvider
	{
		/// <summary>
		/// Attempts to delete a data row from the source used by the data provider given the key data passed as an argument.
		/// </summary>
		bool Delete( EditingDetailsCollection keyData );

		/// <summary>
		/// Deletes multiple data rows from the data source that are defined by the filteringCondition operand tree.
		/// </summary>
		/// <returns>The number of rows affected by the delete operation. If -1 is returned, validation did not pass, if -2 is returned, formatting did not pass.</returns>
		int DeleteMultiple( IOperand<bool> deletionCriteria );

		/// <summary>
		/// Updates a specified row in the data source with new data. The keyData argument uniquely identifies the data row the 
		/// data provider will modify.
		/// </summary>
		bool Update( EditingDetailsCollection keyData, EditingDetailsCollection updatedValues );

		/// <summary>
		/// Updates multiple rows contained within the data source that match the criteria defined by 
		/// the filtering operand tree passed as a parameter, with the fields / values defined by updatedValues.
		/// </summary>
		int UpdateMultiple( IOperand<bool> filteringCondition, EditingDetailsCollection updatedValues );

		/// <summary>
		/// Uses the data source to insert n data rows, where rowData is an array of EditingDetailsCollection 
		/// representing rows of data. 
		/// This method may use either a single collection of 'rows' ( one array element = one row, 
		/// n columns ) or n collections of 'rows' - one collection per column ( array element = one column, 
		/// n rows ).
		/// The InsertManner property passed to the object constructor defines which of these two algorithms is chosen in the Insert method. In addition, if there is a configured IUpdateableDataProvider object which
		/// prefers one algorithm over another, but the data control has selected another, a DataProviderException is thrown,
		/// and available manner is passed in the exception object.
		/// </summary>
		/// <returns>If the insert collection contains at least one GUID, the most recent value is returned</returns>

		int Insert( EditingDetailsCollection[] rowData );

		/// <summary>
		/// Checks formatted field/value data before it is written. It runs alongside Format, and a
		/// failure is reported as -1 by DeleteMultiple, while a Format failure is reported as -2.
		/// </summary>
		void Validate( EditingDetailsCollection  data );
		/// <summary>
		/// Formats a collection of data elements ( key / value pairs ) into data fields, where the fields match the column name of
		/// the data source and the values conform to the data type. Also can permit language translation (convert from one human interface input method 
		/// to another ), and lookup columns - if the field refers to an external table. Also formats binary data for BLOB columns.
		/// </summary>
		void Format(EditingDetailsCollection data);
		/// <summary>
		/// Gets the mode of row insertion of the system - whether to insert rows one by one or n rows in a single 
		/// procedure call. Note that due to the nature of some databases, it may wish to use two-phase insert, one to get the record, and another to 
		/// insert it. 
		/// Because there are many types of data sources, the data provider may not know which form an end-user wishes to take.
		/// In that case, the DataProviderException is thrown, and the DataProviderException.AvailableManner shows which capability the data source is opening for.
		/// </summary>
		DataEditingCapability InsertSupport { get; }
		/// <summary>
		/// Gets a value indicating if a data provider supports updating. 
		/// </summary>
		DataEditingCapability UpdateSupport { get; }
		/// <summary>
		/// Gets a value indicating if a data provider supports deletion.
		/// </summary>
		DataEditingCapability DeleteSupport { get; }
	
	}
}
