/*
 * Wraps an IDataReader as a data provider. GetItemProperties reads the reader's schema table and
 * builds one column descriptor per schema row, using that row's position as the column ordinal.
 * Enumeration advances the reader, so it can run forward only once, and each descriptor reads the
 * current row by ordinal.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

namespace SysaVo.WinForms.Data
{
	public sealed class DataReaderProvider : Internal.IDataProvider
	{
		private IDataReader mi_dataReader;
		public DataReaderProvider()
		{
		}

		public DataReaderProvider(IDataReader dataReader)
		{
			DataReader = dataReader;
		}

		public IDataReader DataReader
		{
			get
			{
				return mi_dataReader;
			}

			set
			{
				mi_dataReader = value;
			}
		}

		Internal.ItemProperties Internal.IDataProvider.GetItemProperties()
		{
			int index = 0;
			DataTable propTable = DataReader.GetSchemaTable();
			PropertyDescriptor[] props = new PropertyDescriptor[propTable.Rows.Count];

			foreach (DataRow row in propTable.Rows)
			{
				props[index] = new ColumnPropertyDescriptor((string)row["ColumnName"], index, (Type)row["DataType"]);
				index++;
			}

			return new Internal.ItemProperties(props);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			while (DataReader.Read())
			{
				// Each item is the reader itself, so its values change on the next Read; read them
				// through the descriptors before moving on.
				yield return DataReader;
			}
		}
	}

	internal sealed class ColumnPropertyDescriptor : Internal.TypedPropertyDescriptor
	{
		private int m_ordinalNumber;

		public ColumnPropertyDescriptor(string name, int ordinalNumber, Type type)
			: base(name, type)
		{
			m_ordinalNumber = ordinalNumber;
		}

		public override object GetValue(object component)
		{
			IDataReader r = (IDataReader)component;
			return r.GetValue(m_ordinalNumber);
		}
	}
}
