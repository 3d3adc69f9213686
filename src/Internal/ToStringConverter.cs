/*
 * Turns a cell value into display text, converting non-string values to doubles first when a
 * numeric converter is set.
 */
using System;

namespace SysaVo.WinForms.Data.Internal
{
	public class ToStringConverter
	{
		private NumericConverter numericConverter;

		public ToStringConverter( NumericConverter numericConverter )
		{
			this.numericConverter = numericConverter;
		}

		public virtual String Convert( Object value, ICustomFormatter formatter,
			IFormatProvider formatProvider )
		{
			if ( value == null || value == DBNull.Value )
				return String.Empty;
			else if ( !( value is String ) && this.numericConverter != null )
				value = numericConverter.ConvertToDouble( value, formatProvider );

			// Null and DBNull yield an empty string; strings are formatted as given.
			return formatter.Format( null, value, formatProvider );
		}
	}
}
