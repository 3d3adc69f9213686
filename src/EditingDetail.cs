using System.Collections.ObjectModel;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// The value of one column of a row being inserted, updated or deleted.
	/// </summary>
	public class EditingDetail
	{
		private readonly string sourceColumn;
		private readonly object rawValue;

		public EditingDetail(string sourceColumn, object rawValue)
		{
			this.sourceColumn = sourceColumn;
			this.rawValue = rawValue;
			FormattedValue = rawValue;
		}

		/// <summary>
		/// The column of the data source the value belongs to.
		/// </summary>
		public string SourceColumn
		{
			get { return sourceColumn; }
		}

		/// <summary>
		/// The value as the caller gave it.
		/// </summary>
		public object RawValue
		{
			get { return rawValue; }
		}

		/// <summary>
		/// The value as the data provider writes it; the raw value until the provider formats it.
		/// </summary>
		public object FormattedValue { get; set; }
	}

	/// <summary>
	/// The column values of one row being edited.
	/// </summary>
	public class EditingDetailsCollection : Collection<EditingDetail>
	{
		/// <summary>
		/// The detail of the column, or null when the row holds none.
		/// </summary>
		public EditingDetail this[string sourceColumn]
		{
			get
			{
				foreach (EditingDetail detail in this)
				{
					if (detail.SourceColumn == sourceColumn)
						return detail;
				}
				return null;
			}
		}
	}
}
