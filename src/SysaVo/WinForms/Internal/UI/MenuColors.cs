using System.Drawing;

namespace SysaVo.WinForms.Internal
{
	/// <summary>
	/// Border colours of the menu look that the flat check boxes and buttons borrow.
	/// </summary>
	public static class MenuColors
	{
		public static Color MenuBorderHighlighted
		{
			get { return Color.FromArgb( 229, 195, 101 ); }
		}

		public static Color MenuBorderSeparatorLight
		{
			get { return Color.FromArgb( 197, 197, 197 ); }
		}
	}
}
