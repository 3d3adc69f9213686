using System.ComponentModel;

using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines methods to manipulate data groups within a data grid's data item.
	/// </summary>
	/// <remarks>
	/// This interface is typically used for end-user extensibility of the control components. Most uses of the SysaVo components for .NET do not ever have a need to work with this interface.
	/// </remarks>
	public interface IDataGroup : IDataGroupItem, IIndexableEnumerable<IDataGroupItem>
	{
		/// <summary>
		/// Indicates if a data group contains data groups as its child items.
		/// </summary>
		/// <remarks>
		/// When this property is true the child items might not implement <see cref="IColumnarDataGroup"/> interface since the items 
		/// might be flattened into a single list of group items. This is necessary for the reasons such as supporting top-N threshold grouping.
		/// </remarks>
		bool ContainsGroups
		{
			// When true, child items may be flattened group items rather than columnar groups, for
			// example to support a top-N threshold group.
			get;
		}

		/// <summary>
		/// Gets the title of the item as it appears (or would appear, depending on the view) in the data grid.
		/// </summary>
		/// <remarks>
		/// Returns the item's title depending on the current value of the data grid's DataItemCaptionPosition property. For data groups, the title is simply the value of the
		/// group by field.
		/// </remarks>
		string Title
		{
			// Depends on the grid's caption position. For a group it is the value of the group-by
			// field.
			get;
		}

		/// <summary>
		/// Returns the display string for the specified field in this data group.
		/// </summary>
		/// <param name="field">
		/// The field whose display value is to be returned.
		/// </param>
		/// <returns>
		/// The display value for the specified field.
		/// </returns>
		string GetDisplayValue(DataField field);
		
		/// <summary>
		/// Gets the collection of properties of each object contained in the data group.
		/// </summary>
		/// <returns>
		/// The collection of properties for this data group.
		/// </returns>
		PropertyDescriptorCollection Properties
		{
			// The properties of the items in this group, which child rows are read through.
			get;
		}
	}
}
