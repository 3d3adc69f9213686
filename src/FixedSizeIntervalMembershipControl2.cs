/*
 * Shows and edits the origin and size of a time-span fixed size interval grouping through two
 * time-span editors, which InitializeComponent lays out. Assigning GroupMembership stores the
 * grouping in the base class and loads its Origin and Size into the editors. It then attaches
 * handlers that copy each edited value back to the grouping, and applies the grouping's display
 * format when one is set.
 */
using System;
using System.Windows.Forms;

using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data
{
	#region FixedSizeIntervalMembershipControl2
	/// <summary>
	/// Specialization of the Fixed Size Interval User Control for the TIME_SPAN type.
	/// </summary>
    internal partial class FixedSizeIntervalMembershipControl2 : GroupMembershipUserControl
    {
        #region - Constructor -
        /// <summary>
        /// Creates a FixedSizeIntervalMembershipControl2.
        /// </summary>
        public FixedSizeIntervalMembershipControl2()
        {
            // Creates the labels and the two editors; their captions stay placeholders until
            // GroupMembership is assigned.
            InitializeComponent();
        }
        #endregion 
        #region - Public Properties -
        #region GroupMembership
        /// <summary>
        /// Gets or sets the group membership associated with the user control.  Setting it changes its GUI.
        /// </summary>
        public override DataField.IGroupMembership GroupMembership
        {
            get { return base.GroupMembership; }
            set
            {
                // The base property is set first, so the guards in the handlers below compare
                // against the new grouping; handlers attached by an earlier assignment then see a
                // different grouping and return without writing.
                base.GroupMembership = value;
                TimeSpanDataField.FixedSizeIntervalGrouping fixedSizeIntervalGrouping = null;
                // A value of another type throws InvalidCastException here, after the base
                // property already holds it; a null value passes the cast and fails at the Origin
                // read below.
                fixedSizeIntervalGrouping = (TimeSpanDataField.FixedSizeIntervalGrouping)value;
                m_labelOrigin.Text = Resources.UIGroupingOrigin;
                // The editor is loaded before its handler is attached, so this initial value is
                // not written back through the new handler.
                m_timeSpanEditUserControlOrigin.Value = fixedSizeIntervalGrouping.Origin;
                m_timeSpanEditUserControlOrigin.ValueChanged += delegate(object sender, EventArgs e)
                {
                    if (!Object.ReferenceEquals(GroupMembership, fixedSizeIntervalGrouping)) return;
                    fixedSizeIntervalGrouping.Origin = m_timeSpanEditUserControlOrigin.Value;
                };
                m_labelSize.Text = Resources.UIGroupingSize;
                m_timeSpanEditUserControlSize.Value = fixedSizeIntervalGrouping.Size;
                m_timeSpanEditUserControlSize.ValueChanged += delegate(object sender, EventArgs e)
                {
                    if (!Object.ReferenceEquals(GroupMembership, fixedSizeIntervalGrouping)) return;
                    fixedSizeIntervalGrouping.Size = m_timeSpanEditUserControlSize.Value;
                };
                // Without a display format, both editors keep the format they already have.
                if (String.IsNullOrEmpty(fixedSizeIntervalGrouping.DisplayFormat) == false)
                {
                    m_timeSpanEditUserControlOrigin.Format = fixedSizeIntervalGrouping.DisplayFormat;
                    m_timeSpanEditUserControlSize.Format = fixedSizeIntervalGrouping.DisplayFormat;
                }
            }
        }
        #endregion
        #endregion
        #region - Public Methods -
        #region Dispose
        /// <summary>
        /// Dispose the user control.
        /// </summary>
        /// <param name="disposing"><c>true</c> if managed resources should be disposed; otherwise, <c>false</c>.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #endregion
    }
	#endregion
}
