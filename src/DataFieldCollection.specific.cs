using System;
using System.ComponentModel;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
	public partial class DataFieldCollection
	{
		/// <summary>
		/// Replaces the fields with one field per column of the schema, of the type that supports
		/// the column's data type; columns of other types get no field.
		/// </summary>
		public void FillFromSchema(ItemProperties schema)
		{
			Clear();
			foreach (PropertyDescriptor descriptor in schema)
			{
				Type type = descriptor.PropertyType;
				DataField field;
				// Boolean comes before Numeric, which also accepts bool.
				if (BooleanDataField.SupportsDataType(type))
					field = new BooleanDataField();
				else if (NumericDataField.SupportsDataType(type))
					field = new NumericDataField(type);
				else if (StringDataField.SupportsDataType(type))
					field = new StringDataField(type);
				else if (DateTimeDataField.SupportsDataType(type))
					field = new DateTimeDataField();
				else if (TimeSpanDataField.SupportsDataType(type))
					field = new TimeSpanDataField();
				else if (ImageDataField.SupportsDataType(type))
					field = new ImageDataField(type);
				else
					continue;
				field.Type = type;
				field.DataPath = descriptor.Name;
				if (descriptor.DisplayName != descriptor.Name)
					field.DisplayName = descriptor.DisplayName;
				field.PropertyDescriptors = new PropertyDescriptor[] { descriptor };
				Add(field);
			}
		}

		/// <summary>
		/// Links the fields to the fields of the owner with the same ID; a field the owner lacks is
		/// added to it.
		/// </summary>
		public void Restore(DataFieldCollection owner)
		{
			for (int i = 0; i < Count; i++)
			{
				DataField field = owner.Find(this[i].ID);
				if (field == null)
					owner.Add(this[i]);
				else if (field != this[i])
					this[i] = field;
			}
		}

		/// <summary>
		/// The descriptor reading each field's value, in the order of the fields.
		/// </summary>
		public PropertyDescriptorCollection GetPropertyDescriptors()
		{
			PropertyDescriptor[] descriptors = new PropertyDescriptor[Count];
			for (int i = 0; i < Count; i++)
				descriptors[i] = ((IDataFieldEx)this[i]).ItemDescriptor;
			return new PropertyDescriptorCollection(descriptors);
		}
	}
}
