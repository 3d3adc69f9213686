/*
 * A flat button that shows the selected option's text and, when clicked, opens a context menu
 * listing Items with the current entry checked. Picking an entry assigns SelectedIndex.
 * SelectedIndex is the only selection state: SelectedValue reads and writes through it, and each
 * assignment updates Text and raises SelectedValueChanged, even when nothing changes. Painting
 * adds a border and arrow either always or only while the mouse is over the button.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>
	/// Flat button that shows the text of the selected option and drops down the list of options
	/// when clicked. Every assignment of SelectedIndex or SelectedValue raises SelectedValueChanged.
	/// </summary>
	[DefaultEvent( "SelectedValueChanged" )]
	public class DropDownImageButton : Button
	{
		private const int ARROW_WIDTH = 12;

		private readonly List<DropDownButtonOption> m_items = new List<DropDownButtonOption>();
		private int m_selectedIndex = -1;
		private bool m_alwaysPaintBorderAndArrow = true;
		private bool m_mouseOver;

		public DropDownImageButton()
		{
			FlatStyle = FlatStyle.Flat;
			FlatAppearance.BorderSize = 0;
			TextAlign = ContentAlignment.MiddleLeft;
			// Right padding reserves ARROW_WIDTH pixels so the text does not run under the painted
			// arrow.
			Padding = new Padding( 0, 0, ARROW_WIDTH, 0 );
		}

		[DefaultValue( true )]
		public bool AlwaysPaintBorderAndArrow
		{
			get { return m_alwaysPaintBorderAndArrow; }
			set
			{
				m_alwaysPaintBorderAndArrow = value;
				Invalidate();
			}
		}

		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public List<DropDownButtonOption> Items
		{
			get { return m_items; }
		}

		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int SelectedIndex
		{
			get { return m_selectedIndex; }
			set
			{
				// -1 is allowed and means no selection, which clears Text.
				if( value < -1 || value >= m_items.Count )
				{
					throw new ArgumentOutOfRangeException( "value" );
				}
				m_selectedIndex = value;
				Text = value < 0 ? string.Empty : m_items[value].Text;
				OnSelectedValueChanged( this );
			}
		}

		[Browsable( false ), DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public object SelectedValue
		{
			get { return m_selectedIndex < 0 ? null : m_items[m_selectedIndex].Value; }
			set
			{
				// FindIndex gives -1 when no option matches, so an unknown value clears the
				// selection instead of throwing; object.Equals also matches a null value to the
				// first option whose Value is null.
				SelectedIndex = m_items.FindIndex( delegate( DropDownButtonOption option ) { return object.Equals( option.Value, value ); } );
			}
		}

		public event EventHandler SelectedValueChanged;

		protected virtual void OnSelectedValueChanged( object sender )
		{
			EventHandler handler = SelectedValueChanged;
			if( handler != null )
			{
				handler( sender, EventArgs.Empty );
			}
		}

		protected override void OnClick( EventArgs e )
		{
			base.OnClick( e );
			// A new menu is built on each click, so it always reflects the current Items and
			// selection.
			ContextMenuStrip menu = new ContextMenuStrip();
			for( int i = 0; i < m_items.Count; i++ )
			{
				ToolStripMenuItem menuItem = new ToolStripMenuItem( m_items[i].Text );
				menuItem.Tag = i;
				menuItem.Checked = i == m_selectedIndex;
				// The handler reads the option's position back from the clicked item's Tag.
				menuItem.Click += delegate( object sender, EventArgs args ) { SelectedIndex = (int)( (ToolStripItem)sender ).Tag; };
				menu.Items.Add( menuItem );
			}
			// Disposal is posted with BeginInvoke, so it runs after the Closed handlers have
			// returned.
			menu.Closed += delegate { BeginInvoke( new MethodInvoker( menu.Dispose ) ); };
			// Opens just below the button's bottom-left corner.
			menu.Show( this, new Point( 0, Height ) );
		}

		protected override void OnMouseEnter( EventArgs e )
		{
			m_mouseOver = true;
			Invalidate();
			base.OnMouseEnter( e );
		}

		protected override void OnMouseLeave( EventArgs e )
		{
			m_mouseOver = false;
			Invalidate();
			base.OnMouseLeave( e );
		}

		protected override void OnPaint( PaintEventArgs pevent )
		{
			base.OnPaint( pevent );
			if( !m_alwaysPaintBorderAndArrow && !m_mouseOver )
			{
				return;
			}
			Rectangle bounds = ClientRectangle;
			using( Pen pen = new Pen( ControlStyleUtils.BorderHoverColor ) )
			{
				pevent.Graphics.DrawRectangle( pen, 0, 0, bounds.Width - 1, bounds.Height - 1 );
			}
			// For a button 23 pixels high, y is 10. The triangle is (x,10), (x+6,10), (x+3,13), a
			// downward arrow 6 wide starting 12 pixels from the right edge.
			int x = bounds.Right - ARROW_WIDTH;
			int y = bounds.Height / 2 - 1;
			Point[] arrow = new Point[] { new Point( x, y ), new Point( x + 6, y ), new Point( x + 3, y + 3 ) };
			// A disabled button draws the arrow in GrayText.
			using( Brush brush = new SolidBrush( Enabled ? ForeColor : SystemColors.GrayText ) )
			{
				pevent.Graphics.FillPolygon( brush, arrow );
			}
		}
	}
}
