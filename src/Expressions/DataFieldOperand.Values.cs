using System;

namespace SysaVo.WinForms.Data.Expressions
{
	internal sealed partial class DataFieldOperand<T>
	{
		/// <summary>
		/// Reads the field's value from the row, converted to T; null and DBNull give null.
		/// </summary>
		/// <param name="row">The data row.</param>
		public IComparable GetValue(object row)
		{
			object value = this.Field.GetValue(row);
			if (value == null || value is DBNull)
				return null;
			return Convert.ChangeType(value, typeof(T)) as IComparable;
		}

		/// <summary>
		/// Gets the field's value from the row as T; a missing value gives default(T).
		/// </summary>
		/// <param name="row">The data row.</param>
		public T GetTypedValue(object row)
		{
			IComparable value = this.GetValue(row);
			if (value == null)
				return default(T);
			return (T)value;
		}
	}
}
