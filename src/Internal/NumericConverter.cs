/*
 * Maps values of a column's type to nullable doubles and back, so numeric work can run on one
 * type. Callers get a subclass from FromType and call the public ConvertToDouble and
 * ConvertFromDouble. Those screen out null (and DBNull going in) before delegating to the abstract
 * NotNull pair that each private subclass implements. Types that FromType does not handle get a
 * converter that yields null both ways.
 */
using System;

namespace SysaVo.WinForms.Data.Internal
{
	public abstract class NumericConverter
	{
		/// <summary>
		/// Ticks per millisecond: DateTime and TimeSpan values are scaled down by this into doubles
		/// and multiplied back out.
		/// </summary>
		public const Int32 TicksUnit = 10000;

		/// <summary>
		/// Receives a value that is neither null nor DBNull, so implementations cast it directly; a
		/// value of the wrong type throws InvalidCastException.
		/// </summary>
		protected abstract Double? ConvertToDoubleNotNull( Object value, IFormatProvider formatProvider );
		protected abstract Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider );

		public Double? ConvertToDouble( object value, IFormatProvider formatProvider )
		{
			// DBNull, as read from data rows, is treated the same as null.
			if ( value == null || value == DBNull.Value )
				return null;
			else
				return ConvertToDoubleNotNull( value, formatProvider );
		}

		public Object ConvertFromDouble( Double? value, IFormatProvider formatProvider )
		{
			// A null double maps back to null rather than to a default value of the target type.
			if ( value == null )
				return null;
			else
				return ConvertFromDoubleNotNull( value.Value, formatProvider );
		}

		/// <summary>
		/// Picks a converter from the type code of the given type with Nullable stripped by
		/// DataField.RemoveNullableDecorator.
		/// </summary>
		public static NumericConverter FromType( Type type )
		{
			// Primitive types are matched by type code; a type whose code is Object, Empty or
			// DBNull falls through to the checks below.
			switch ( Type.GetTypeCode( DataField.RemoveNullableDecorator( type ) ) )
			{
				case TypeCode.Boolean: return new BooleanConverter();
				case TypeCode.Byte: return new ByteConverter();
				case TypeCode.Char: return new CharConverter();
				case TypeCode.DateTime: return new DateTimeConverter();
				case TypeCode.Decimal: return new DecimalConverter();
				case TypeCode.Double: return new DoubleConverter();
				case TypeCode.Int16: return new Int16Converter();
				case TypeCode.Int32: return new Int32Converter();
				case TypeCode.Int64: return new Int64Converter();
				case TypeCode.SByte: return new SByteConverter();
				case TypeCode.Single: return new SingleConverter();
				case TypeCode.String: return new StringConverter();
				case TypeCode.UInt16: return new UInt16Converter();
				case TypeCode.UInt32: return new UInt32Converter();
				case TypeCode.UInt64: return new UInt64Converter();
			}

			// TimeSpan has type code Object, so it is recognised by direct comparison; every other
			// type gets NullConverter.
			if ( type == typeof( TimeSpan ) )
				return new TimeSpanConverter();
			else
				return new NullConverter();
		}

		private sealed class BooleanConverter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				// Any nonzero value, including NaN, converts to true.
				return ( value != 0.0d );
			}

			protected override Double? ConvertToDoubleNotNull( Object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>(
					( ( ( Boolean ) value ) == true ) ? 1d : 0d );
			}
		}

		private sealed class ByteConverter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				// The cast drops the fraction, so 7.9 becomes 7; the same truncation applies to
				// the other integer converters below.
				return ( Byte ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( Byte ) value ) );
			}
		}

		private sealed class SByteConverter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return ( SByte ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( SByte ) value ) );
			}
		}

		private sealed class CharConverter : NumericConverter
		{
			protected override object ConvertFromDoubleNotNull( double value, IFormatProvider formatProvider )
			{
				// Truncates to a 16-bit unsigned value and uses it as the character code.
				return ( Char ) ( UInt16 ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( Char ) value ) );
			}
		}

		private sealed class DateTimeConverter : NumericConverter
		{
			protected override object ConvertFromDoubleNotNull( double value, IFormatProvider formatProvider )
			{
				// Scales milliseconds back to ticks, so 2.5 becomes 25,000 ticks.
				return new DateTime( ( Int64 ) ( value * NumericConverter.TicksUnit ) );
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				DateTime time;
				time = ( DateTime ) value;
				// Integer division runs before the cast, so sub-millisecond ticks are lost: 25,999
				// ticks give 2 and come back as 20,000.
				return new System.Nullable<double>( ( Double ) ( time.Ticks / NumericConverter.TicksUnit ) );
			}
		}
		private sealed class TimeSpanConverter : NumericConverter
		{
			protected override object ConvertFromDoubleNotNull( double value, IFormatProvider formatProvider )
			{
				// Inverse of the millisecond scaling below: 1500.0 gives 15,000,000 ticks, which
				// is 1.5 seconds.
				return new TimeSpan( ( Int64 ) ( value * TicksUnit ) );
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				TimeSpan time;
				time = ( TimeSpan ) value;
				// As with DateTime, integer division truncates to whole milliseconds before the
				// conversion to double.
				return new System.Nullable<double>( ( Double ) ( time.Ticks / TicksUnit ) );
			}
		}
		
		private sealed class DecimalConverter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				// The Decimal constructor throws OverflowException for NaN, infinities or
				// magnitudes beyond Decimal's range.
				return new Decimal( value );
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				// Conversion to double may lose digits beyond double precision.
				return new System.Nullable<double>( Decimal.ToDouble( ( Decimal ) value ) );
			}
		}

		private sealed class DoubleConverter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				// Unlike the other subclasses, this accepts any IConvertible value, so a string or
				// integer stored in a double column is still converted, with the format provider
				// used for parsing.
				return Convert.ChangeType( value, typeof( Double ), formatProvider ) as Double?;
			}
		}

		private sealed class SingleConverter : NumericConverter
		{

			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				// Narrowing to float rounds to single precision.
				return ( Single ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( Single ) value ) );
			}
		}

		private sealed class Int32Converter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return ( Int32 ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( Int32 ) value ) );
			}
		}

		private sealed class Int16Converter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return ( Int16 ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( Int16 ) value ) );
			}
		}

		private sealed class Int64Converter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return ( Int64 ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				// Integers above 2^53 in magnitude are rounded when widened to double, so they may
				// not round trip exactly.
				return new System.Nullable<double>( ( Double ) ( ( Int64 ) value ) );
			}
		}

		private sealed class UInt32Converter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return ( UInt32 ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( UInt32 ) value ) );
			}
		}

		private sealed class UInt16Converter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return ( UInt16 ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( UInt16 ) value ) );
			}
		}

		private sealed class UInt64Converter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return ( UInt64 ) value;
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				return new System.Nullable<double>( ( Double ) ( ( UInt64 ) value ) );
			}
		}

		private sealed class StringConverter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				// Uses the default format with the given provider, so the decimal separator
				// follows that culture.
				return value.ToString( formatProvider );
			}

			protected override Double? ConvertToDoubleNotNull( object value, IFormatProvider formatProvider )
			{
				// Double.Parse throws FormatException for text that is not a number under the
				// provider's culture.
				return new System.Nullable<double>( Double.Parse( ( String ) value, formatProvider ) );
			}
		}

		/// <summary>
		/// Used for types FromType does not handle: both directions yield null, so such values read
		/// as missing.
		/// </summary>
		private sealed class NullConverter : NumericConverter
		{
			protected override Object ConvertFromDoubleNotNull( Double value, IFormatProvider formatProvider )
			{
				return null;
			}

			protected override Double? ConvertToDoubleNotNull(
				object value, IFormatProvider formatProvider )
			{
				return null;
			}
		}
	}

}
