using System;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Provides an interface to the underlying source of data to query the 'updatable' capabilities. 
	/// Popular data sources are database contexts (<see cref="E:DataSource.Created"/>), 
	/// in-memory sortable and filterable POCO (<see cref="E:SortableObjectList.Created"/>) arrays.
	/// A data source can support any combination of insert, update and delete functionality. 
	/// The capability (either <see cref="DataEditingCapability.None"/>, 
	/// <see cref="DataEditingCapability.SingleRow"/> or <see cref="DataEditingCapability.MultiRow"/>)
	/// can be assigned to a particular operation while masking other capabilities. For instance,
	/// a DataBinder with a DataSource created by a SortableObjectList source would set UpdateSupport to 
	/// <see cref="DataEditingCapability.SingleRow"/> and delete / insert support to <see cref="DataEditingCapability.None"/>
	/// assuming the POCO type contained within the SortableObjectList doesn't support Insert / Delete.
	/// </summary>
	public interface IUpdateableConsumer
	{
		/// <summary>
		/// Attempts to delete the data row / rows determined by the key collection. Key data is
		/// the collection of primary key values ( field ID / value ) that determines 
		/// which rows are affected by the deletion operation.
		/// </summary>
		/// <returns>True if the operation completely succeeded. False otherwise.</returns>
		bool Delete(EditingDetailsCollection key);
		/// <summary>
		/// Attempts to insert the data rows contained in the rows collection. This collection includes column data 
		/// ( all fields / values) formatted by <see cref="IUpdateableDataProvider.Format"/> and 
		/// validated by <see cref="IUpdateableDataProvider.Validate"/>.
		/// </summary>
		/// <returns>Returns the number of rows successfully inserted, or if a GUID field is used as a primary key, it can optionally return the GUID of the most recently inserted.</returns>
		int Insert(EditingDetailsCollection[] rows);
		/// <summary>
		/// Attempts to update the data rows contained in the rows collection. This collection includes column data
		/// ( updated fields / new values ) formatted by <see cref="IUpdateableDataProvider.Format"/> and 
		/// validated by <see cref="IUpdateableDataProvider.Validate"/>.
		/// </summary>
		/// <returns>True if the operation completely succeeds, false otherwise.</returns>
		bool Update(EditingDetailsCollection key, EditingDetailsCollection updatedItems);
		/// <summary>
		/// Returns the capability of an <see cref="IUpdateableConsumer"/> to delete rows from the data context. This governs
		/// how the DataBinder will call the <see cref="IUpdateableConsumer.Delete"/> method. SingleRow supports
		/// one row deletion, multirow supports key data constructed of &lt; col / val &gt; where any number of records might match.
		/// If none, Validate throws an <see cref="Exception"/>.
		/// </summary>
		DataEditingCapability DeleteSupport { get; }
		/// <summary>
		/// Returns the capability of an <see cref="IUpdateableConsumer"/> to insert rows into the data context. This governs
		/// how the DataBinder will call the <see cref="IUpdateableConsumer.Insert"/> method. SingleRow supports
		/// one row insert, multirow supports insert of an array of inserts with possibly a higher performance.
		/// If none, Validate throws an <see cref="Exception"/>.
		/// </summary>
		DataEditingCapability InsertSupport { get; }
		/// <summary>
		/// Returns the capability of an <see cref="IUpdateableConsumer"/> to update rows in the data context. This governs
		/// how the DataBinder will call the <see cref="IUpdateableConsumer.Update"/> method. SingleRow supports
		/// one row update, multirow supports update of an array of updates with possibly a higher performance.
		/// If none, Validate throws an <see cref="Exception"/>.
		/// </summary>
		DataEditingCapability UpdateSupport { get; }
	}
}
