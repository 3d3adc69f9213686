using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>
	/// Edits a TimeSpan in one numeric box per unit, laid out by Format: d, h, m, s and f (milliseconds)
	/// stand for the units, the count of letters for the digits shown in Text, and quoted or other
	/// characters are shown as they are, e.g. "d 'days' h:m:s f 'ms'". The value is kept within
	/// MinValue and MaxValue; Text holds the formatted value.
	/// </summary>
	[DefaultEvent( "ValueChanged" )]
	public class TimeSpanEditUserControl : UserControl
	{
		private const string DEFAULT_FORMAT = "d 'days' h:m:s f 'ms'";

		private class Part
		{
			public char Unit;
			public int Width;
			public string Literal;
			public NumericUpDown Editor;
		}

		private readonly TableLayoutPanel m_panel;
		private readonly List<Part> m_parts = new List<Part>();
		private string m_format = DEFAULT_FORMAT;
		private TimeSpan m_value = TimeSpan.Zero;
		private TimeSpan m_minValue = TimeSpan.Zero;
		private TimeSpan m_maxValue = TimeSpan.MaxValue;
		private bool m_updating;

		public TimeSpanEditUserControl()
		{
			// One row: the literals and the boxes of the smaller units take their own width, the box
			// of the largest unit the rest.
			m_panel = new TableLayoutPanel();
			m_panel.Dock = DockStyle.Fill;
			m_panel.RowCount = 1;
			m_panel.Margin = new Padding( 0 );
			Controls.Add( m_panel );
			BuildParts();
		}

		[DefaultValue( DEFAULT_FORMAT )]
		public string Format
		{
			get { return m_format; }
			set
			{
				m_format = value;
				BuildParts();
			}
		}

		public TimeSpan MinValue
		{
			get { return m_minValue; }
			set
			{
				m_minValue = value;
				Value = m_value;
			}
		}

		public TimeSpan MaxValue
		{
			get { return m_maxValue; }
			set
			{
				m_maxValue = value;
				BuildParts();
				Value = m_value;
			}
		}

		public TimeSpan Value
		{
			get { return m_value; }
			set
			{
				if( value < m_minValue )
				{
					value = m_minValue;
				}
				if( value > m_maxValue )
				{
					value = m_maxValue;
				}
				bool changed = value != m_value;
				m_value = value;
				UpdateParts();
				if( changed )
				{
					OnValueChanged( EventArgs.Empty );
				}
			}
		}

		public event EventHandler ValueChanged;

		protected virtual void OnValueChanged( EventArgs e )
		{
			EventHandler handler = ValueChanged;
			if( handler != null )
			{
				handler( this, e );
			}
		}

		private static long UnitTicks( char unit )
		{
			switch( unit )
			{
				case 'd': return TimeSpan.TicksPerDay;
				case 'h': return TimeSpan.TicksPerHour;
				case 'm': return TimeSpan.TicksPerMinute;
				case 's': return TimeSpan.TicksPerSecond;
				default: return TimeSpan.TicksPerMillisecond;
			}
		}

		/// <summary>
		/// The ticks of the next larger unit that the format shows, or 0 when the unit is the largest.
		/// </summary>
		private long EnclosingTicks( char unit )
		{
			long enclosing = 0;
			foreach( Part part in m_parts )
			{
				long ticks = part.Editor == null ? 0 : UnitTicks( part.Unit );
				if( ticks > UnitTicks( unit ) && ( enclosing == 0 || ticks < enclosing ) )
				{
					enclosing = ticks;
				}
			}
			return enclosing;
		}

		private void BuildParts()
		{
			string format = m_format;
			// A standard one-letter format, or none, has no layout of its own.
			if( string.IsNullOrEmpty( format ) || format == "g" || format == "G" || format == "c" )
			{
				format = "d:h:mm:ss.fff";
			}
			m_parts.Clear();
			StringBuilder literal = new StringBuilder();
			for( int i = 0; i < format.Length; i++ )
			{
				char c = format[i];
				if( c == 'd' || c == 'h' || c == 'm' || c == 's' || c == 'f' || c == 'F' )
				{
					int start = i;
					while( i + 1 < format.Length && format[i + 1] == c )
					{
						i++;
					}
					AddLiteral( literal );
					Part part = new Part();
					part.Unit = char.ToLowerInvariant( c );
					part.Width = i - start + 1;
					m_parts.Add( part );
				}
				else if( c == '\'' || c == '"' )
				{
					int end = format.IndexOf( c, i + 1 );
					if( end < 0 )
					{
						end = format.Length;
					}
					literal.Append( format, i + 1, end - i - 1 );
					i = end;
				}
				else if( c == '\\' && i + 1 < format.Length )
				{
					literal.Append( format[++i] );
				}
				else
				{
					literal.Append( c );
				}
			}
			AddLiteral( literal );

			m_panel.SuspendLayout();
			m_panel.Controls.Clear();
			m_panel.ColumnStyles.Clear();
			m_panel.ColumnCount = m_parts.Count;
			foreach( Part part in m_parts )
			{
				if( part.Literal != null )
				{
					Label label = new Label();
					label.AutoSize = true;
					label.Text = part.Literal;
					label.Margin = new Padding( 0, 4, 0, 0 );
					m_panel.Controls.Add( label );
					continue;
				}
				part.Editor = new NumericUpDown();
				part.Editor.Margin = new Padding( 0 );
				part.Editor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
				// The digits are typed, or stepped with the arrow keys and the wheel: the buttons
				// would leave too little room to show them.
				part.Editor.Controls[0].Visible = false;
				part.Editor.ValueChanged += new EventHandler( PartValueChanged );
				m_panel.Controls.Add( part.Editor );
			}
			foreach( Part part in m_parts )
			{
				if( part.Editor != null )
				{
					long enclosing = EnclosingTicks( part.Unit );
					long unit = UnitTicks( part.Unit );
					part.Editor.Maximum = enclosing == 0 ? m_maxValue.Ticks / unit : enclosing / unit - 1;
					m_panel.ColumnStyles.Add( enclosing == 0 ? new ColumnStyle( SizeType.Percent, 100 )
						: new ColumnStyle( SizeType.Absolute, TextRenderer.MeasureText( part.Editor.Maximum.ToString(), Font, Size.Empty, TextFormatFlags.NoPadding ).Width + 8 ) );
				}
				else
				{
					m_panel.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize ) );
				}
			}
			m_panel.ResumeLayout();
			UpdateParts();
		}

		private void AddLiteral( StringBuilder literal )
		{
			if( literal.Length > 0 )
			{
				Part part = new Part();
				part.Literal = literal.ToString();
				m_parts.Add( part );
				literal.Length = 0;
			}
		}

		/// <summary>
		/// Shows the value in the unit boxes and in Text.
		/// </summary>
		private void UpdateParts()
		{
			m_updating = true;
			try
			{
				StringBuilder text = new StringBuilder();
				foreach( Part part in m_parts )
				{
					if( part.Editor == null )
					{
						text.Append( part.Literal );
						continue;
					}
					long enclosing = EnclosingTicks( part.Unit );
					long ticks = enclosing == 0 ? m_value.Ticks : m_value.Ticks % enclosing;
					long number = ticks / UnitTicks( part.Unit );
					part.Editor.Value = Math.Min( number, part.Editor.Maximum );
					text.Append( number.ToString().PadLeft( part.Width, '0' ) );
				}
				base.Text = text.ToString();
			}
			finally
			{
				m_updating = false;
			}
		}

		private void PartValueChanged( object sender, EventArgs e )
		{
			if( m_updating )
			{
				return;
			}
			decimal ticks = 0;
			foreach( Part part in m_parts )
			{
				if( part.Editor != null )
				{
					ticks += part.Editor.Value * UnitTicks( part.Unit );
				}
			}
			Value = ticks >= TimeSpan.MaxValue.Ticks ? TimeSpan.MaxValue : new TimeSpan( (long)ticks );
		}
	}
}
