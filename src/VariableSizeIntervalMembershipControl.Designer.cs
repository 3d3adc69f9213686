using System;
using System.ComponentModel;

using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data
{
	#region VariableSizeIntervalMembershipControl
	/// <summary>
	/// Specialization of the Group Membership User Control for the TIME_SPAN variable size interval type.
	/// </summary>
	partial class VariableSizeIntervalMembershipControl
	{
		#region - Windows Form Designer generated code
		#region Dispose
		/// <summary>
		/// Clean up any resources being used.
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
		#region InitializeComponent
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			m_labelOrigin = new System.Windows.Forms.Label();
			m_labelGroupSize = new System.Windows.Forms.Label();
			m_textBoxGroupTitle = new System.Windows.Forms.TextBox();
			m_labelGroupTitle = new System.Windows.Forms.Label();
			m_timeSpanEditUserControlSize = new TimeSpanEditUserControl();
			m_timeSpanEditUserControlOrigin = new TimeSpanEditUserControl();
			m_buttonDelete = new System.Windows.Forms.Button();
			m_intervalRange = new System.Windows.Forms.Label();
			m_intervalEditUserControl = new IntervalEditControl<TimeSpan, TimeSpan>();
			SuspendLayout();
			// 
			// m_labelOrigin
			// 
			m_labelOrigin.AutoSize = true;
			m_labelOrigin.Location = new System.Drawing.Point(4, 8);
			m_labelOrigin.Name = "m_labelOrigin";
			m_labelOrigin.Size = new System.Drawing.Size(35, 13);
			m_labelOrigin.TabIndex = 2;
			m_labelOrigin.Text = "label1";
			// 
			// m_labelGroupSize
			// 
			m_labelGroupSize.AutoSize = true;
			m_labelGroupSize.Location = new System.Drawing.Point(4, 107);
			m_labelGroupSize.Name = "m_labelGroupSize";
			m_labelGroupSize.Size = new System.Drawing.Size(35, 13);
			m_labelGroupSize.TabIndex = 3;
			m_labelGroupSize.Text = "label1";
			// 
			// m_textBoxGroupTitle
			// 
			m_textBoxGroupTitle.Enabled = false;
			m_textBoxGroupTitle.Location = new System.Drawing.Point(107, 78);
			m_textBoxGroupTitle.Name = "m_textBoxGroupTitle";
			m_textBoxGroupTitle.Size = new System.Drawing.Size(159, 20);
			m_textBoxGroupTitle.TabIndex = 15;
			// 
			// m_labelGroupTitle
			// 
			m_labelGroupTitle.AutoSize = true;
			m_labelGroupTitle.Location = new System.Drawing.Point(4, 81);
			m_labelGroupTitle.Name = "m_labelGroupTitle";
			m_labelGroupTitle.Size = new System.Drawing.Size(29, 13);
			m_labelGroupTitle.TabIndex = 14;
			m_labelGroupTitle.Text = "label";
			// 
			// m_timeSpanEditUserControlSize
			// 
			m_timeSpanEditUserControlSize.Enabled = false;
			m_timeSpanEditUserControlSize.Location = new System.Drawing.Point(106, 102);
			m_timeSpanEditUserControlSize.MaxValue = TimeSpan.Parse("10675199.02:48:05.4775807");
			m_timeSpanEditUserControlSize.MinValue = TimeSpan.Parse("00:00:00");
			m_timeSpanEditUserControlSize.Name = "m_timeSpanEditUserControlSize";
			m_timeSpanEditUserControlSize.Size = new System.Drawing.Size(160, 26);
			m_timeSpanEditUserControlSize.TabIndex = 16;
			// 
			// m_timeSpanEditUserControlOrigin
			// 
			m_timeSpanEditUserControlOrigin.Location = new System.Drawing.Point(106, 4);
			m_timeSpanEditUserControlOrigin.MaxValue = TimeSpan.Parse("10675199.02:48:05.4775807");
			m_timeSpanEditUserControlOrigin.MinValue = TimeSpan.Parse("00:00:00");
			m_timeSpanEditUserControlOrigin.Name = "m_timeSpanEditUserControlOrigin";
			m_timeSpanEditUserControlOrigin.Size = new System.Drawing.Size(160, 26);
			m_timeSpanEditUserControlOrigin.TabIndex = 9;
			// 
			// m_intervalEditUserControl
			// 
			m_intervalEditUserControl.SetNumericGrouping(null);
			m_intervalEditUserControl.Location = new System.Drawing.Point(7, 33);
			m_intervalEditUserControl.Margin = new System.Windows.Forms.Padding(0);
			m_intervalEditUserControl.Name = "m_intervalEditUserControl";
			m_intervalEditUserControl.Size = new System.Drawing.Size(259, 40);
			m_intervalEditUserControl.TabIndex = 13;
			// 
			// m_buttonDelete
			// 
			m_buttonDelete.Location = new System.Drawing.Point(104, 151);
			m_buttonDelete.Name = "m_buttonDelete";
			m_buttonDelete.Size = new System.Drawing.Size(160, 23);
			m_buttonDelete.TabIndex = 22;
			m_buttonDelete.Text = "Delete interval";
			m_buttonDelete.UseVisualStyleBackColor = true;
			m_buttonDelete.Click += DeleteSelectedInterval;
			// 
			// m_intervalRange
			// 
            m_intervalRange.AutoSize = false;
			m_intervalRange.Location = new System.Drawing.Point(104, 131);
			m_intervalRange.Name = "m_labelIntervalRange";
			m_intervalRange.Size = new System.Drawing.Size(160, 13);
			m_intervalRange.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			m_intervalRange.TabIndex = 23;
			// 
			// TimeSpanVariableSizeIntervalGroupMembershipUserControl
			// 
			Controls.Add(m_intervalRange);
			Controls.Add(m_intervalEditUserControl);
			Controls.Add(m_timeSpanEditUserControlOrigin);
			Controls.Add(m_timeSpanEditUserControlSize);
			Controls.Add(m_textBoxGroupTitle);
			Controls.Add(m_labelGroupTitle);
			Controls.Add(m_labelOrigin);
			Controls.Add(m_labelGroupSize);
			Controls.Add(m_buttonDelete);
			Name = "TimeSpanVariableSizeIntervalGroupMembershipUserControl";
			Size = new System.Drawing.Size(1166, 667);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
		#endregion
		#region - Form Designer Variables -
		private System.ComponentModel.IContainer components = null;
		System.Windows.Forms.Label m_labelOrigin;
		System.Windows.Forms.Label m_labelGroupSize;
		IntervalEditControl<TimeSpan, TimeSpan> m_intervalEditUserControl;
		System.Windows.Forms.TextBox m_textBoxGroupTitle;
		System.Windows.Forms.Label m_labelGroupTitle;
		private TimeSpanEditUserControl m_timeSpanEditUserControlSize;
		private TimeSpanEditUserControl m_timeSpanEditUserControlOrigin;
		private System.Windows.Forms.Button m_buttonDelete;
		private System.Windows.Forms.Label m_intervalRange;
		#endregion
	}
	#endregion
}
