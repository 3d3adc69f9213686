namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines common members for data groups arranged as a data table columnar structure.
	/// </summary>
	/// <remarks>
	/// A data group can be arranged as a columnar data slice that represents a contents of a data 
	/// table column for the columns whose <see cref="IDataFieldEx.CreateLeafOperand()"/> method returns 
	/// column data (e.g. <see cref="Expressions.ColumnReference"/> objects). 
	/// Note that all its child groups must be columnar.  Some columnar 
	/// data groups cannot be pivoted due to a nature of the source. 
	/// </remarks>
	/// <seealso cref="IDataGroup"/>
	public interface IColumnarDataGroup:IDataGroup
	{
		/// <summary>
		/// Gets data from a specified column.
		/// </summary>
		/// <param name="columnIndex">
		/// An index of a column to get the data from. This parameter is ignored when 
		/// a columnar data group is not pivoted (<see cref="IsPivoted"/> is <u>false</u>).
		/// </param>
		/// <returns>
		/// An array of the referenced column data or <u>null</u> when 
		/// the data was not read from the data reader.
		/// </returns>
		/// <remarks>
		/// The result of this operation points to the column data without any conversions performed. 
		/// </remarks>
		object GetData(int columnIndex);
		
		/// <summary>
		/// Indicates if a columnar data group is pivoted.
		/// </summary>
		bool IsPivoted
		{
			// When false, GetData ignores its column index and PivotCount is zero.
			get;
		}
		
		/// <summary>
		/// Gets the number of columns to be pivoted.
		/// </summary>
		/// <remarks>
		/// When a columnar data group is not pivoted (<see cref="IsPivoted"/> is <u>false</u>), 
		/// this property returns zero.
		/// </remarks>
		int PivotCount
		{
			// Zero whenever IsPivoted is false, so it cannot serve as a column count for unpivoted
			// groups.
			get;
		}
	}
}
