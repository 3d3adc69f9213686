/*
 * Keeps averages as doubles: input is read through the wrapped converter, but output is never cast
 * back to the source type.
 */
using System;

namespace SysaVo.WinForms.Data.Internal
{
	public sealed class AverageNumericConverter : NumericConverter
	{
		private NumericConverter converter;

		public AverageNumericConverter( NumericConverter converter )
		{
			this.converter = converter;
		}

		protected override object ConvertFromDoubleNotNull( double value, IFormatProvider formatProvider )
		{
			return value;
		}

		protected override double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
		{
			// Doubles skip the wrapped converter; for other values, .Value throws if the wrapped
			// converter yields null.
			if ( Type.GetTypeCode( value.GetType() ) == TypeCode.Double )
				return new System.Nullable<double>( ( Double ) value );
			else
				return new System.Nullable<double>( converter.ConvertToDouble( value, formatProvider ).Value );
		}
	}
}
