using System.Collections;
using System.ComponentModel;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Defines data transformer functionality.
	/// </summary>
	public interface IDataTransformer
	{
		/// <summary>
		/// Transforms the data fields with respect to the given items.
		/// </summary>
		void TransformDataFields(DataFieldCollection dataFields, IEnumerable items);

		/// <summary>
		/// Transforms the given items.
		/// </summary>
		IEnumerable TransformItems(DataFieldCollection dataFields, IEnumerable items);

		/// <summary>
		/// Transforms a range of the given items.
		/// </summary>
		IEnumerable TransformItemRange(int startIndex, int count, IEnumerable items, bool returnLeaves);

		/// <summary>
		/// Occurs when the transformed data changes.
		/// </summary>
		event ListChangedEventHandler DataChanged;
	}
}
