/*
 * A WinForms panel that edits a numeric variable-size interval grouping: its origin, an embedded
 * interval editor, and title and size fields for either the selected interval or the lower or
 * upper outer group. SetGroupMembership must be called with a grouping before the fields do
 * anything, because it subscribes the editor's events and the input controls' change handlers.
 * Editor selection events copy the chosen item's title and size into the fields. While they do
 * this the change handlers are detached, so the model is written only by user edits. The flags
 * m_isLower and m_isUpper decide whether the title box writes the lower group title, the upper
 * group title or the selected interval's title.
 */
using System;
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
	internal class NumericVariableSizeIntervalGroupMembershipControl:UserControl
	{
		///<summary>
		///Returns the current group membership editable data.
		///</summary>
		///<returns>The current group membership data.</returns>
		public DataField.IGroupMembership  GetGroupMembership()
		{
			return m_groupMembership;
		}
		///<summary>
		///Sets the group membership editable data and binds the controls to it.
		///</summary>
		///<param name="value">The group membership data.</param>
		public void  SetGroupMembership(DataField.IGroupMembership  value)
		{
			m_groupMembership=value;
			// The argument must really be a NumericDataField.VariableSizeIntervalGrouping, or this
			// cast throws InvalidCastException.
			NumericDataField.VariableSizeIntervalGrouping  groupMembership=(NumericDataField.VariableSizeIntervalGrouping)value;
			m_intervalEditUserControl.SubscribeIntervalAdded(new EventHandler(M_IntervalEditUserControl_Changed));
			m_intervalEditUserControl.SubscribeUpperGroupClicked(new EventHandler(M_IntervalEditUserControl_UpperGroupClicked));
			m_intervalEditUserControl.SubscribeLowerGroupClicked(new EventHandler(M_IntervalEditUserControl_LowerGroupClicked));
			m_intervalEditUserControl.SetNumericGrouping((DataField.VariableSizeIntervalGrouping<double,double>)groupMembership);
			m_labelOrigin.Text=Resources.UIGroupingOrigin;
			m_labelGroupTitle.Text=Resources.UIGroupingGroupTitle;
			m_labelGroupSize.Text=Resources.UIGroupingSize;
			m_numericUpDownOrigin.Value=(decimal)groupMembership.Origin;
			// The anonymous handler captures the grouping and writes each origin change straight
			// back into it.
			m_numericUpDownOrigin.ValueChanged+=new EventHandler(

					delegate(object sender,EventArgs args)
					{	groupMembership.Origin=(double)m_numericUpDownOrigin.Value;
					}
			);
			m_numericUpDownSize.ValueChanged+=new EventHandler(M_NumericUpDownSize_ValueChanged);
			m_textBoxGroupTitle.TextChanged+=new EventHandler(M_TextBoxGroupTitle_TextChanged);
			// In FirstRecord origin mode the range label is taken off the panel, so interval
			// ranges are never shown, even though handlers still set its text.
			if(groupMembership.OriginMode==IntervalOriginMode.FirstRecord)
			{	Controls.Remove(m_labelIntervalRange);
			}
			NumericDataField  field=(NumericDataField)groupMembership.DataField;
			// Both up-downs use the field's precision, so origin and sizes show as many decimals
			// as the field's values.
			m_numericUpDownSize.DecimalPlaces=field.Precision;
			m_numericUpDownOrigin.DecimalPlaces=field.Precision;
		}
		///<summary>
		///Initializes the common user control's data.
		///</summary>
		///<remarks>This method performes the common actions to initialize user control's data.</remarks>
		public NumericVariableSizeIntervalGroupMembershipControl()
		{	InitializeComponent();
			AutoSize=true;
			Dock=DockStyle.Fill;
		}
		private void  M_IntervalEditUserControl_LowerGroupClicked(object  sender,EventArgs  e)
		{	m_labelIntervalRange.Text=string.Empty;
			// The handler is detached while the stored title is loaded, so filling the box is not
			// treated as an edit and written back.
			m_textBoxGroupTitle.TextChanged-=new EventHandler(M_TextBoxGroupTitle_TextChanged);
			m_textBoxGroupTitle.Text=((NumericDataField.VariableSizeIntervalGrouping)m_groupMembership).LowerGroupTitle;
			m_textBoxGroupTitle.TextChanged+=new EventHandler(M_TextBoxGroupTitle_TextChanged);
			// From now on, title edits go to the lower group title. Size and delete are disabled
			// because only the title of an outer group is edited here.
			m_isUpper=false;
			m_isLower=true;
			m_textBoxGroupTitle.Enabled=true;
			m_numericUpDownSize.Enabled=false;
			m_buttonDelete.Enabled=false;
		}
		private void  M_IntervalEditUserControl_UpperGroupClicked(object  sender,EventArgs  e)
		{	m_labelIntervalRange.Text=string.Empty;
			m_textBoxGroupTitle.TextChanged-=new EventHandler(M_TextBoxGroupTitle_TextChanged);
			m_textBoxGroupTitle.Text=((NumericDataField.VariableSizeIntervalGrouping)m_groupMembership).UpperGroupTitle;
			m_textBoxGroupTitle.TextChanged+=new EventHandler(M_TextBoxGroupTitle_TextChanged);
			m_isUpper=true;
			m_isLower=false;
			m_textBoxGroupTitle.Enabled=true;
			m_numericUpDownSize.Enabled=false;
			m_buttonDelete.Enabled=false;
		}
		/// <summary>
		/// The checks run in order: lower group, then upper group, then the selected interval. An
		/// interval title is written only when neither outer group is active and something is
		/// selected.
		/// </summary>
		private void  M_TextBoxGroupTitle_TextChanged(object  sender,EventArgs  e)
		{	if(m_isLower)
			{	((NumericDataField.VariableSizeIntervalGrouping)m_groupMembership).LowerGroupTitle=m_textBoxGroupTitle.Text;
			}
			else if(m_isUpper)
			{	((NumericDataField.VariableSizeIntervalGrouping)m_groupMembership).UpperGroupTitle=m_textBoxGroupTitle.Text;
			}
			else if(m_intervalEditUserControl.GetNumericSelected()!=null)
			{	m_intervalEditUserControl.GetNumericSelected().Title=m_textBoxGroupTitle.Text;
				m_intervalEditUserControl.ResetSegments();
			}
		}
		private void  M_NumericUpDownSize_ValueChanged(object  sender,EventArgs  e)
		{	if(m_intervalEditUserControl.GetNumericSelected()!=null)
			{	m_intervalEditUserControl.GetNumericSelected().Size=(double)m_numericUpDownSize.Value;
				m_intervalEditUserControl.ResetSegments();
				// A size change shifts where this interval ends, so the range text is recomputed.
				m_labelIntervalRange.Text=GetDescription();
			}
		} 
		/// <summary>
		/// Runs when the editor raises its interval-added event. It leaves outer-group mode and
		/// enables the fields only if an interval is selected.
		/// </summary>
		private void  M_IntervalEditUserControl_Changed(object  sender,EventArgs  e)
		{	m_isLower=false;
			m_isUpper=false;
			bool  enabled=(m_intervalEditUserControl.GetNumericSelected()!=null);
			m_buttonDelete.Enabled=enabled;
			m_textBoxGroupTitle.Enabled=enabled;
			m_numericUpDownSize.Enabled=enabled;
			// Both handlers are detached while the selection's values are loaded, then reattached
			// at the end, so loading never changes the model.
			m_numericUpDownSize.ValueChanged-=new EventHandler(M_NumericUpDownSize_ValueChanged);
			m_textBoxGroupTitle.TextChanged-=new EventHandler(M_TextBoxGroupTitle_TextChanged);
			if(m_intervalEditUserControl.GetNumericSelected()==null)
			{	m_numericUpDownSize.Value=0;
				m_textBoxGroupTitle.Text=string.Empty;
				m_labelIntervalRange.Text=string.Empty;
			}
			else
			{	m_numericUpDownSize.Value=(decimal)m_intervalEditUserControl.GetNumericSelected().Size;
				m_textBoxGroupTitle.Text=m_intervalEditUserControl.GetNumericSelected().Title;
				m_labelIntervalRange.Text=GetDescription();
			}
			m_numericUpDownSize.ValueChanged+=new EventHandler(M_NumericUpDownSize_ValueChanged);
			m_textBoxGroupTitle.TextChanged+=new EventHandler(M_TextBoxGroupTitle_TextChanged);
		}
		/// <summary>
		/// Walks the intervals from the origin, adding sizes until it reaches the selected one. For
		/// example, with origin 10, sizes 5, 3 and 7 and the second selected, it returns "15 - 18".
		/// If nothing matches, the end value stays 0.
		/// </summary>
		private string  GetDescription()
		{	double  val1=m_intervalEditUserControl.GetNumericGrouping().Origin;
			double  val2=0;
			foreach(DataField.IntervalDefinition<double>  currentInterval in m_intervalEditUserControl.GetNumericGrouping().Intervals)
			{	if(currentInterval==m_intervalEditUserControl.GetNumericSelected())
				{	val2=val1+currentInterval.Size;
					break;
				}
				val1+=currentInterval.Size;
			}
			return string.Format("{0} - {1}",
					m_intervalEditUserControl.GetNumericGrouping().DataField.FormatValue(val1),
					m_intervalEditUserControl.GetNumericGrouping().DataField.FormatValue(val2)
			);
		}
		/// <summary>
		/// Wired to the delete button in InitializeComponent.
		/// </summary>
		private void  Button1_Click(object  sender,EventArgs  e)
		{	m_intervalEditUserControl.DeleteSelectedInterval();
		}
		protected override void  Dispose(bool  disposing)
		{	if(disposing&&(m_components!=null))
			{	m_components.Dispose();
			}
			base.Dispose(disposing);
		}
		///<summary>
		///Initializes control's internal data.
		///</summary>
		///<remarks>This method initializes control's internal data.</remarks>
		private void  InitializeComponent()
		{	this.m_labelOrigin=new System.Windows.Forms.Label();
			this.m_labelGroupSize=new System.Windows.Forms.Label();
			this.m_numericUpDownOrigin=new System.Windows.Forms.NumericUpDown();
			this.m_textBoxGroupTitle=new System.Windows.Forms.TextBox();
			this.m_labelGroupTitle=new System.Windows.Forms.Label();
			this.m_numericUpDownSize=new System.Windows.Forms.NumericUpDown();
			this.m_intervalEditUserControl=new IntervalEditControl<double,double>();
			this.m_buttonDelete=new System.Windows.Forms.Button();
			this.m_labelIntervalRange=new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownOrigin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownSize)).BeginInit();
			this.SuspendLayout();
			// 
			// m_labelOrigin
			// 
			this.m_labelOrigin.AutoSize = true;
			this.m_labelOrigin.Location = new System.Drawing.Point(4, 5);
			this.m_labelOrigin.Name = "m_labelOrigin";
			this.m_labelOrigin.Size = new System.Drawing.Size(35, 13);
			this.m_labelOrigin.TabIndex = 2;
			this.m_labelOrigin.Text = "label1";
			// 
			// m_labelGroupSize
			// 
			this.m_labelGroupSize.AutoSize = true;
			this.m_labelGroupSize.Location = new System.Drawing.Point(4, 102);
			this.m_labelGroupSize.Name = "m_labelGroupSize";
			this.m_labelGroupSize.Size = new System.Drawing.Size(35, 13);
			this.m_labelGroupSize.TabIndex = 3;
			this.m_labelGroupSize.Text = "label1";
			// 
			// m_numericUpDownOrigin
			// 
			this.m_numericUpDownOrigin.Location = new System.Drawing.Point(106, 3);
			this.m_numericUpDownOrigin.Maximum = new decimal(new int[] {(int)-1, (int)-1, (int)-1, (int)0});
			this.m_numericUpDownOrigin.Minimum = new decimal(new int[] {(int)-1, (int)-1, (int)-1, (int)-2147483648});
			this.m_numericUpDownOrigin.Name = "m_numericUpDownOrigin";
			this.m_numericUpDownOrigin.Size = new System.Drawing.Size(160, 20);
			this.m_numericUpDownOrigin.TabIndex = 8;
			// 
			// m_textBoxGroupTitle
			// 
			this.m_textBoxGroupTitle.Enabled = false;
			this.m_textBoxGroupTitle.Location = new System.Drawing.Point(105, 74);
			this.m_textBoxGroupTitle.Name = "m_textBoxGroupTitle";
			this.m_textBoxGroupTitle.Size = new System.Drawing.Size(161, 20);
			this.m_textBoxGroupTitle.TabIndex = 10;
			// 
			// m_labelGroupTitle
			// 
			this.m_labelGroupTitle.AutoSize = true;
			this.m_labelGroupTitle.Location = new System.Drawing.Point(4, 77);
			this.m_labelGroupTitle.Name = "m_labelGroupTitle";
			this.m_labelGroupTitle.Size = new System.Drawing.Size(29, 13);
			this.m_labelGroupTitle.TabIndex = 9;
			this.m_labelGroupTitle.Text = "label";
			// 
			// m_numericUpDownSize
			// 
			this.m_numericUpDownSize.Enabled = false;
			this.m_numericUpDownSize.Location = new System.Drawing.Point(106, 100);
			this.m_numericUpDownSize.Maximum = new decimal(new int[] {(int)-1, (int)-1, (int)-1, (int)0});
			this.m_numericUpDownSize.Name = "m_numericUpDownSize";
			this.m_numericUpDownSize.Size = new System.Drawing.Size(160, 20);
			this.m_numericUpDownSize.TabIndex = 13;
			// 
			// m_intervalEditUserControl
			// 
			this.m_intervalEditUserControl.SetNumericGrouping((DataField.VariableSizeIntervalGrouping<double,double>)null);
			this.m_intervalEditUserControl.Location = new System.Drawing.Point(7, 29);
			this.m_intervalEditUserControl.Margin = new System.Windows.Forms.Padding(0);
			this.m_intervalEditUserControl.Name = "m_intervalEditUserControl";
			this.m_intervalEditUserControl.Size = new System.Drawing.Size(259, 40);
			this.m_intervalEditUserControl.TabIndex = 11;
			// 
			// m_buttonDelete
			// 
			this.m_buttonDelete.Location = new System.Drawing.Point(104, 151);
			this.m_buttonDelete.Name = "m_buttonDelete";
			this.m_buttonDelete.Size = new System.Drawing.Size(160, 23);
			this.m_buttonDelete.TabIndex = 22;
			this.m_buttonDelete.Text = "Delete interval";
			this.m_buttonDelete.UseVisualStyleBackColor = true;
			this.m_buttonDelete.Click += new System.EventHandler(Button1_Click);
			// 
			// m_labelIntervalRange
			// 
			this.m_labelIntervalRange.AutoSize = false;
			this.m_labelIntervalRange.Location = new System.Drawing.Point(104, 131);
			this.m_labelIntervalRange.Name = "m_labelIntervalRange";
			this.m_labelIntervalRange.Size = new System.Drawing.Size(160, 13);
			this.m_labelIntervalRange.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.m_labelIntervalRange.TabIndex = 23;
			// 
			// NumericVariableSizeIntervalGroupMembershipControl
			// 
			this.Controls.Add(this.m_labelIntervalRange);
			this.Controls.Add(this.m_numericUpDownSize);
			this.Controls.Add(this.m_textBoxGroupTitle);
			this.Controls.Add(this.m_labelGroupTitle);
			this.Controls.Add(this.m_numericUpDownOrigin);
			this.Controls.Add(this.m_labelOrigin);
			this.Controls.Add(this.m_labelGroupSize);
			this.Controls.Add(this.m_intervalEditUserControl);
			this.Controls.Add(this.m_buttonDelete);
			this.Name = "NumericVariableSizeIntervalGroupMembershipUserControl";
			this.Size = new System.Drawing.Size(1276, 643);
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownOrigin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_numericUpDownSize)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private DataField.IGroupMembership  m_groupMembership;
		/// <summary>
		/// At most one of these two flags is true. A group click sets one of them, and an editor
		/// change clears both.
		/// </summary>
		private bool  m_isLower;
		private bool  m_isUpper;
		private System.ComponentModel.IContainer m_components;
		private Label m_labelOrigin;
		private Label m_labelGroupSize;
		private NumericUpDown m_numericUpDownOrigin;
		private TextBox m_textBoxGroupTitle;
		private Label m_labelGroupTitle;
		private NumericUpDown m_numericUpDownSize;
		private Button m_buttonDelete;
		private Label m_labelIntervalRange;
		private IntervalEditControl<double, double> m_intervalEditUserControl;
	}
}
