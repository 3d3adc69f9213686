namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines a common interface for descriptors assigned to data fields of a data bound structure. 
	/// </summary>
	public interface IDataBoundPropertyDescriptor
	{
		/// <summary>
		///  Indicates if the data field is a primary key in the data source.
		/// </summary>
		bool IsPrimaryKey
		{
			// Read-only. It reports what the data source declares and is not meant to be changed
			// through this interface.
			get;
		}
		
		/// <summary>
		/// Gets a value indicating whether the data field may be <u>null</u>.
		/// </summary>
		bool AllowNull
		{
			// When false, the data field is not expected to hold null.
			get;
		}
		
		/// <summary>
		/// Gets the underlying object that provides additional information about the data field.
		/// </summary>
		object UnderlyingObject
		{
			// The source-specific object, such as a column, the descriptor was built from. Callers
			// must know its type to use it.
			get;
		}
	}
}
