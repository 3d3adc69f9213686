using System;
using System.ComponentModel;
using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data
{
	#region FixedSizeIntervalMembershipControl2
	/// <summary>
	/// Specialization of the Fixed Size Interval User Control for the TIME_SPAN type.
	/// </summary>
	internal partial class FixedSizeIntervalMembershipControl2
	{
		#region - Windows Form Designer generated code
		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			m_labelOrigin = new System.Windows.Forms.Label();
			m_labelSize = new System.Windows.Forms.Label();
			m_timeSpanEditUserControlSize = new TimeSpanEditUserControl();
			m_timeSpanEditUserControlOrigin = new TimeSpanEditUserControl();
			SuspendLayout();
			// 
			// m_labelOrigin
			// 
			m_labelOrigin.AutoSize = true;
			m_labelOrigin.Location = new System.Drawing.Point(4, 34);
			m_labelOrigin.Name = "m_labelOrigin";
			m_labelOrigin.Size = new System.Drawing.Size(35, 13);
			m_labelOrigin.TabIndex = 2;
			m_labelOrigin.Text = "label1";
			// 
			// m_labelSize
			// 
			m_labelSize.AutoSize = true;
			m_labelSize.Location = new System.Drawing.Point(4, 66);
			m_labelSize.Name = "m_labelSize";
			m_labelSize.Size = new System.Drawing.Size(35, 13);
			m_labelSize.TabIndex = 3;
			m_labelSize.Text = "label1";
			// 
			// m_timeSpanEditUserControlSize
			// 
			m_timeSpanEditUserControlSize.Format = "d 'days' h:m:s f 'ms'";
			m_timeSpanEditUserControlSize.Location = new System.Drawing.Point(106, 62);
			m_timeSpanEditUserControlSize.MaxValue = TimeSpan.Parse("10675199.02:48:05.4775807");
			m_timeSpanEditUserControlSize.MinValue = TimeSpan.Parse("00:00:00.0010000");
			m_timeSpanEditUserControlSize.Name = "m_timeSpanEditUserControlSize";
			m_timeSpanEditUserControlSize.Size = new System.Drawing.Size(160, 26);
			m_timeSpanEditUserControlSize.TabIndex = 11;
			m_timeSpanEditUserControlSize.Value = TimeSpan.Parse("00:00:00.0010000");
			// 
			// m_timeSpanEditUserControlOrigin
			// 
			m_timeSpanEditUserControlOrigin.Format = "d 'days' h:m:s f 'ms'";
			m_timeSpanEditUserControlOrigin.Location = new System.Drawing.Point(106, 30);
			m_timeSpanEditUserControlOrigin.MaxValue = TimeSpan.Parse("10675199.02:48:05.4775807");
			m_timeSpanEditUserControlOrigin.MinValue = TimeSpan.Parse("00:00:00");
			m_timeSpanEditUserControlOrigin.Name = "m_timeSpanEditUserControlOrigin";
			m_timeSpanEditUserControlOrigin.Size = new System.Drawing.Size(160, 26);
			m_timeSpanEditUserControlOrigin.TabIndex = 12;
			m_timeSpanEditUserControlOrigin.Value = TimeSpan.Parse("00:00:00");
			// 
			// TimeSpanFixedSizeIntervalGroupMembershipUserControl
			// 
			Controls.Add(m_timeSpanEditUserControlOrigin);
			Controls.Add(m_timeSpanEditUserControlSize);
			Controls.Add(m_labelOrigin);
			Controls.Add(m_labelSize);
			Name = "TimeSpanFixedSizeIntervalGroupMembershipUserControl";
			Size = new System.Drawing.Size(1342, 598);
            Controls.SetChildIndex(m_labelSize, 0);
            Controls.SetChildIndex(m_labelOrigin, 0);
            Controls.SetChildIndex(m_timeSpanEditUserControlSize, 0);
            Controls.SetChildIndex(m_timeSpanEditUserControlOrigin, 0);
            ResumeLayout(false);
			PerformLayout();

		}
        #endregion
        #endregion
        #region - Form Designer Variables -
        private System.ComponentModel.IContainer components = null;
        System.Windows.Forms.Label m_labelOrigin;
        System.Windows.Forms.Label m_labelSize;
        TimeSpanEditUserControl m_timeSpanEditUserControlSize;
        TimeSpanEditUserControl m_timeSpanEditUserControlOrigin;
        #endregion
    }
	#endregion
}
