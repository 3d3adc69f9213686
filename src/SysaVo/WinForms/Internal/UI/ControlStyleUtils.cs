using System.Drawing;

namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>
	/// Colours shared by the flat controls for hover and selection.
	/// </summary>
	public static class ControlStyleUtils
	{
		public static Color BorderHoverColor
		{
			get { return MenuColors.MenuBorderSeparatorLight; }
		}

		public static Color BorderHighlightColor
		{
			get { return MenuColors.MenuBorderHighlighted; }
		}

		public static Color HighlightBackgroundColor
		{
			get { return Color.FromArgb( 255, 238, 194 ); }
		}
	}
}
