using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace SysaVo.WinForms.Data
{
	public sealed class DbDataAdapterProvider : Internal.IRandomAccessDataProvider
	{
		private List<object> mi_items;
		private IDataReader mi_dataReader;
		private IDbDataAdapter mi_source;
		private Internal.ItemProperties mi_itemProperties;

		/// <summary>
		/// Positions follow the order the select query returned its rows.
		/// </summary>
		private object this[int index]
		{
			get
			{
				FillIfNeeded();
				return mi_items[index];
			}
		}

		private DbDataAdapterProvider(IDbDataAdapter source)
		{
			mi_source = source;
		}

		private void OpenReader()
		{
			// Once rows are cached the query is never run again.
			if (mi_items != null)
			{
				return;
			}

			IDbConnection connection = mi_source.SelectCommand.Connection;
			if (connection.State != ConnectionState.Open)
			{
				connection.Open();
			}

			// Closes a reader left open from an earlier call before a new one is executed on the
			// connection.
			if (mi_dataReader != null && !mi_dataReader.IsClosed)
			{
				mi_dataReader.Close();
			}

			mi_dataReader = mi_source.SelectCommand.ExecuteReader();
		}

		private void FillItemPropertiesIfNeeded()
		{
			if (mi_itemProperties != null)
			{
				return;
			}

			DataTable schema = SqlServerDataProvider.ReadSchemaTable(mi_source.SelectCommand);
			List<PropertyDescriptor> props = SqlServerDataProvider.BuildPropertyDescriptors(schema, null);
			mi_itemProperties = new Internal.ItemProperties(props);
		}

		private void FillIfNeeded()
		{
			if (mi_items != null)
			{
				return;
			}

			// Properties are built before the rows, because each row keeps a reference to them, and
			// before the reader is opened, since the schema query runs on the same connection.
			FillItemPropertiesIfNeeded();
			OpenReader();
			// The rows are cached only once all of them are read, so a read that fails is run
			// again by the next call.
			List<object> items = new List<object>();
			int fieldCount = mi_dataReader.FieldCount;

			try
			{
				while (mi_dataReader.Read())
				{
					// Each row gets its own array, so later reads cannot overwrite values already
					// stored.
					object[] values = new object[fieldCount];
					mi_dataReader.GetValues(values);
					items.Add(new SqlServerDataProvider.GroupRow(values, mi_itemProperties));
				}
			}
			finally
			{
				// The connection opened above is left open; only the reader is closed.
				mi_dataReader.Close();
			}
			mi_items = items;
		}

		int SysaVo.WinForms.Internal.IIndexableEnumerable.Count
		{
			get
			{
				FillIfNeeded();
				return mi_items.Count;
			}
		}

		object SysaVo.WinForms.Internal.IIndexableEnumerable.this[int index]
		{
			get
			{
				return this[index];
			}
		}

		public static DbDataAdapterProvider CreateFromDataSource(IDbDataAdapter adapter)
		{
			return new DbDataAdapterProvider(adapter);
		}

		Internal.ItemProperties Internal.IDataProvider.GetItemProperties()
		{
			// This reads only the schema, so callers can get column properties without loading any
			// rows.
			FillItemPropertiesIfNeeded();
			return mi_itemProperties;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			FillIfNeeded();
			return mi_items.GetEnumerator();
		}
	}
}
