using System;
using System.Globalization;
using System.Text;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Formats a TimeSpan with the field's patterns such as "d:h:mm:ss.fff", which
	/// TimeSpan.ToString rejects because ':' and '.' are not escaped. d, h, m and s give days,
	/// hours, minutes and seconds (a doubled letter pads to two digits), f and F give the
	/// fraction of a second (F drops trailing zeros); text in quotes and after '\' is literal.
	/// The largest unit in the pattern takes the whole span, so "h:mm" shows 2 days as "48:00".
	/// An empty pattern and the standard patterns "c", "g" and "G" go to TimeSpan.ToString.
	/// </summary>
	public static class TimeSpanFormat
	{
		private const string Units = "dhms";

		public static string Format( TimeSpan value, string format, CultureInfo culture )
		{
			if( string.IsNullOrEmpty( format ) )
				format = "g";
			if( format == "c" || format == "g" || format == "G" )
				return value.ToString( format, culture );

			// The largest unit present absorbs the larger ones.
			int largest = Units.Length;
			foreach( char c in format )
				if( Units.IndexOf( c ) >= 0 && Units.IndexOf( c ) < largest )
					largest = Units.IndexOf( c );

			StringBuilder result = new StringBuilder();
			if( value < TimeSpan.Zero )
			{
				result.Append( '-' );
				value = value.Duration();
			}

			for( int i = 0; i < format.Length; i++ )
			{
				char c = format[ i ];
				if( c == '\'' || c == '"' )
				{
					int end = format.IndexOf( c, i + 1 );
					if( end < 0 )
						end = format.Length;
					result.Append( format, i + 1, end - i - 1 );
					i = end;
					continue;
				}
				if( c == '\\' && i + 1 < format.Length )
				{
					result.Append( format[ ++i ] );
					continue;
				}

				int count = 1;
				while( i + count < format.Length && format[ i + count ] == c )
					count++;

				int unit = Units.IndexOf( c );
				if( unit >= 0 )
				{
					long number;
					switch( c )
					{
						case 'd': number = value.Days; break;
						case 'h': number = unit == largest ? (long) value.TotalHours : value.Hours; break;
						case 'm': number = unit == largest ? (long) value.TotalMinutes : value.Minutes; break;
						default: number = unit == largest ? (long) value.TotalSeconds : value.Seconds; break;
					}
					result.Append( number.ToString( count > 1 ? "D2" : "D", culture ) );
				}
				else if( c == 'f' || c == 'F' )
				{
					string fraction = ( value.Ticks % TimeSpan.TicksPerSecond ).ToString( "D7", culture ).Substring( 0, Math.Min( count, 7 ) );
					result.Append( c == 'F' ? fraction.TrimEnd( '0' ) : fraction );
				}
				else
				{
					result.Append( c, count );
				}
				i += count - 1;
			}
			return result.ToString();
		}
	}
}
