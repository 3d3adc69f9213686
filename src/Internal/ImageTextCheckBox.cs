/*
 * Draws a check box as a flat toggle button in menu colours, whose border and fill depend on both
 * the checked state and the pointer state (resting, hovering or pressed). Each colour lives in its
 * own property. Setters push a value into FlatAppearance only when it matches the current checked
 * state. The mouse overrides and OnCheckedChanged then switch the active set as the pointer or the
 * state changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
    public class ImageTextCheckBox : CheckBox
    {
        public ImageTextCheckBox( )
        {
            FlatStyle = FlatStyle.Flat;
            // Clicking never flips Checked by itself. Code elsewhere must set Checked, and
            // OnCheckedChanged then switches the colours.
            AutoCheck = false;
            Appearance = Appearance.Button;
            ImageAlign = ContentAlignment.MiddleLeft;
            TextAlign = ContentAlignment.MiddleCenter;
            TextImageRelation = TextImageRelation.ImageBeforeText;
            UnCheckedMouseDownBorderColor =
            CheckedMouseDownBorderColor =
                MenuColors.MenuBorderHighlighted;
            UnCheckedMouseOverBorderColor =
            CheckedMouseOverBorderColor =
                MenuColors.MenuBorderSeparatorLight;
            // BackColor has to be set before the lines below, because the unchecked border and all
            // hover and press fills copy it. With these defaults, hovering or pressing changes
            // only the border, never the fill.
            BackColor = ProfessionalColors.MenuStripGradientBegin;
            // Checked is still false at this point, so this setter only stores the value. The next
            // line is the one that reaches FlatAppearance.BorderColor.
            CheckedBorderColor = MenuColors.MenuBorderHighlighted;
            UnCheckedBorderColor = BackColor;
            CheckedBackColor = ProfessionalColors.MenuStripGradientBegin;
            UnCheckedBackColor = BackColor;
            UnCheckedMouseDownBackColor =
            CheckedMouseDownBackColor =
            CheckedMouseOverBackColor =
            UnCheckedMouseOverBackColor = BackColor;
        }
        #region color management
        /// <summary>
        /// The four press and hover border colours below are only stored. No setter writes them
        /// into FlatAppearance; _setCond and OnMouseDown read them when the pointer arrives or
        /// presses.
        /// </summary>
        Color _checked_mouse_down_border_color;
        public Color CheckedMouseDownBorderColor
        {
            get { return _checked_mouse_down_border_color; }
            set { _checked_mouse_down_border_color = value; }
        }
        Color _checked_mouse_over_border_color;
        public Color CheckedMouseOverBorderColor
        {
            get { return _checked_mouse_over_border_color; }
            set { _checked_mouse_over_border_color = value; }
        }
        Color _unchecked_mouse_down_border_color;
        public Color UnCheckedMouseDownBorderColor
        {
            get { return _unchecked_mouse_down_border_color; }
            set { _unchecked_mouse_down_border_color = value; }
        }
        Color _unchecked_mouse_over_border_color;
        public Color UnCheckedMouseOverBorderColor
        {
            get { return _unchecked_mouse_over_border_color; }
            set { _unchecked_mouse_over_border_color = value; }
        }
        Color _checked_border_color;
        /// <summary>
        /// This setter and the state-specific ones below write to FlatAppearance only while the
        /// control is in the matching state. A colour for the other state waits until
        /// OnCheckedChanged or a mouse event applies it.
        /// </summary>
        public new Color CheckedBorderColor
        {
            get { return _checked_border_color; }
            set
            {
                _checked_border_color = value;
                if (Checked) FlatAppearance.BorderColor = value;
            }
        }
        Color _unchecked_border_color;
        public new Color UnCheckedBorderColor
        {
            get { return _unchecked_border_color; }
            set
            {
                _unchecked_border_color = value;
                if (!Checked) FlatAppearance.BorderColor = value;
            }
        }
        Color _checked_back_color;
        public new Color CheckedBackColor
        {
            get { return _checked_back_color; }
            set
            {
                _checked_back_color = value;
                // Written every time, because FlatAppearance uses CheckedBackColor only while the
                // box is checked.
                FlatAppearance.CheckedBackColor = value;
            }
        }
        /// <summary>
        /// There is no backing field. The unchecked resting fill is the control's own BackColor, so
        /// setting either property changes both.
        /// </summary>
        public new Color UnCheckedBackColor
        {
            get { return BackColor; }
            set
            {
                BackColor = value;
            }
        }
        Color _checked_mouse_over_back_color;
        public Color CheckedMouseOverBackColor
        {
            get { return _checked_mouse_over_back_color; }
            set
            {
                _checked_mouse_over_back_color = value;
                if (Checked) FlatAppearance.MouseOverBackColor = value;
            }
        }
        Color _checked_mouse_down_back_color;
        public Color CheckedMouseDownBackColor
        {
            get { return _checked_mouse_down_back_color; }
            set
            {
                _checked_mouse_down_back_color = value;
                if (Checked) FlatAppearance.MouseDownBackColor = value;
            }
        }
        Color _unchecked_mouse_over_back_color;
        public Color UnCheckedMouseOverBackColor
        {
            get { return _unchecked_mouse_over_back_color; }
            set
            {
                _unchecked_mouse_over_back_color = value;
                if (!Checked) FlatAppearance.MouseOverBackColor = value;
            }
        }
        Color _unchecked_mouse_down_back_color;
        public Color UnCheckedMouseDownBackColor
        {
            get { return _unchecked_mouse_down_back_color; }
            set
            {
                _unchecked_mouse_down_back_color = value;
                if (Checked) return;
                FlatAppearance.MouseDownBackColor = value;
            }
        }
        /// <summary>
        /// Also rewrites FlatAppearance.CheckedBackColor, which OnMouseDown replaces with the
        /// pressed colour while checked.
        /// </summary>
        void _setCheckedColors( )
        {
            var fa = FlatAppearance;
            fa.BorderColor = CheckedBorderColor;
            fa.MouseDownBackColor = CheckedMouseDownBackColor;
            fa.MouseOverBackColor = CheckedMouseOverBackColor;
            fa.CheckedBackColor = CheckedBackColor;
        }
        /// <summary>
        /// Restores the resting unchecked colours; BackColor is reassigned so the unchecked
        /// background is applied again.
        /// </summary>
        void _setUnCheckedColors( )
        {
            var fa = FlatAppearance;
            fa.BorderColor = UnCheckedBorderColor;
            fa.MouseDownBackColor = UnCheckedMouseDownBackColor;
            fa.MouseOverBackColor = UnCheckedMouseOverBackColor;
            BackColor = UnCheckedBackColor;
        }
#endregion
        /// <summary>
        /// Applies the hover fill and hover border for the current state.
        /// </summary>
        void _setCond( )
        {
            if (Checked)
            {
                FlatAppearance.MouseOverBackColor = CheckedMouseOverBackColor;
                FlatAppearance.BorderColor = CheckedMouseOverBorderColor;
                return;
            }
            FlatAppearance.MouseOverBackColor = UnCheckedMouseOverBackColor;
            FlatAppearance.BorderColor = UnCheckedMouseOverBorderColor;
        }
        /// <summary>
        /// Leaving the control brings back the resting colours of whichever state is current.
        /// </summary>
        protected override void OnMouseLeave( EventArgs args )
        {
            base.OnMouseLeave( args );
            if (Checked)
            {
                _setCheckedColors( );
                return;
            }
            _setUnCheckedColors( );
        }
        protected override void OnMouseEnter( EventArgs args )
        {
            base.OnMouseEnter( args );
            _setCond( );
        }
        protected override void OnMouseUp( MouseEventArgs args )
        {
            base.OnMouseUp( args );
            // DisplayRectangle and args.Location are both in client coordinates. On a 100×24
            // button, a release at (40, 10) keeps the hover look because the pointer is still over
            // the control. A release at (120, 10), after dragging out, restores the resting
            // colours.
            var a = DisplayRectangle;
            if (a.Contains( args.Location )) _setCond( );
            else if (Checked) _setCheckedColors( );
            else _setUnCheckedColors( );
        }
        protected override void OnMouseDown( MouseEventArgs args )
        {
            base.OnMouseDown( args );
            // While checked, the pressed fill goes into CheckedBackColor rather than
            // MouseDownBackColor. _setCheckedColors later puts the stored CheckedBackColor back.
            if (Checked) FlatAppearance.CheckedBackColor = CheckedMouseDownBackColor;
            else FlatAppearance.MouseDownBackColor = UnCheckedMouseDownBackColor;
            FlatAppearance.BorderColor
                = Checked ? CheckedMouseDownBorderColor 
                : UnCheckedMouseDownBorderColor;
        }
        protected override void OnCheckedChanged( EventArgs args )
        {
            // Colours switch before base raises CheckedChanged, so handlers already see the new
            // state's look.
            if (Checked) _setCheckedColors( );
            else _setUnCheckedColors( );
            base.OnCheckedChanged( args );
        }
    }
}
