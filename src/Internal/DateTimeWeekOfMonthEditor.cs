/*
 * A WinForms filter editor with five week-of-month check boxes and an "all weeks" box, turning the
 * ticked boxes into a week-of-month condition and loading a condition back into the boxes. Two
 * flags stop the "all" box and the week boxes from triggering each other and merge bulk changes
 * into one ConditionChanged notification. NotWeekOfMonthEditor hosts one of these editors as a
 * child, reuses its boxes and builds a negated condition from them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace SysaVo.WinForms.Data.Internal
{
	[ToolboxItem( false ), EditorBrowsable( EditorBrowsableState.Never )]
	public partial class DateTimeWeekOfMonthEditor : ConditionEditorBase, ICheckBoxArrayProvider
	{
#region Data members

		/// <summary>
		/// Built on first access; index 0 is the first week, up to index 4 for the fifth.
		/// </summary>
		private CheckBox[]	checks;
		/// <summary>
		/// True while the "all" box pushes its state into every week box, so their handlers neither
		/// clear "all" nor raise events.
		/// </summary>
		private bool syncingChecks;
		/// <summary>
		/// True while a week box clears the "all" box, so that change does not spread back to the
		/// week boxes.
		/// </summary>
		private bool ignoreAllChanged;

		private IContainer components;
		private CheckBox allCheckBox;
		private CheckBox firstCheckBox;
		private FlowLayoutPanel checkLayout;
		private CheckBox secondCheckBox;
		private CheckBox thirdCheckBox;
		private CheckBox fourthCheckBox;
		private CheckBox fifthCheckBox;
	
#endregion

#region Properties

		internal CheckBox[]	Checks
		{
			get 
			{
				// The array captures the box fields when first read, so it must not be read before
				// InitializeComponent has created them.
				if( checks == null )
					checks = new CheckBox[]{ firstCheckBox, secondCheckBox, 
											thirdCheckBox, fourthCheckBox, 
															fifthCheckBox };
						
				return checks;
			}
		}

		CheckBox[] ICheckBoxArrayProvider.CheckBoxes { get { return Checks; } }

		private bool	All
		{
			get { return allCheckBox.Checked;  }
			set { allCheckBox.Checked = value; }
		}

		public override string DisplayString
		{
			get { return Resources.FilterConditionWeekOfMonth; }
		}

#endregion

#region Private methods

		private void ApplyLabels( )
		{
			firstCheckBox.Text		= Resources.First;
			secondCheckBox.Text	= Resources.Second;
			thirdCheckBox.Text		= Resources.Third;
			fourthCheckBox.Text	= Resources.Fourth;
			fifthCheckBox.Text		= Resources.Fifth;
			allCheckBox.Text		= Resources.AllWeeks;
		}

#endregion

#region Protected methods

		protected override ITreeFieldFilteringCondition CreateCondition()
		{
			WeekOfMonthCondition condition = new WeekOfMonthCondition( DataField );
			
			// Week i of the condition follows box i, so the order of Checks decides which week
			// each box stands for.
			for( int i = 0; i < Checks.Length; ++i )
				condition.SetWeekSelected( i, Checks[i].Checked );
			
			return condition;
		}

		protected override bool SetConditionProtected( ITreeFieldFilteringCondition condition )
		{
			WeekOfMonthCondition data = condition as WeekOfMonthCondition;
			if( data != null )
			{						
				// Each box whose state changes fires OnCheckChanged, which clears "all" and raises
				// ConditionChanged.
				for( int i = 0; i < Checks.Length; ++i )
					Checks[i].Checked = data.IsWeekSelected( i );
			}
			return data != null;
		}

		protected override void CopyValuesProtected( ConditionEditorBase editor )
		{
			ICheckBoxArrayProvider withChecks = editor as ICheckBoxArrayProvider;
			if( withChecks != null )
			{
				// Copies by position from any editor that exposes check boxes, such as the negated
				// wrapper, which hands out this class's own boxes.
				for( int i = 0; i < withChecks.CheckBoxes.Length; ++i )
				{
					CheckBox check = withChecks.CheckBoxes[i];
					Checks[i].Checked = check.Checked;					
				}
			}
		}

#endregion

#region Construction
	
		public DateTimeWeekOfMonthEditor( )
		{
			InitializeComponent( );
			
			// Labels come from resources and replace the placeholder texts set in
			// InitializeComponent.
			ApplyLabels( );
			
			// Handlers go on after InitializeComponent and ApplyLabels, so setup does not raise
			// ConditionChanged.
			foreach( var check in Checks )
				check.CheckedChanged += this.OnCheckChanged;
		}
		
#endregion

#region Events handling		

		private void OnCheckChanged( object sender, EventArgs e )
		{
			if( !syncingChecks )
			{
				ignoreAllChanged = true;

				// A manual week change always clears "all", even when all five weeks end up
				// ticked.
				allCheckBox.Checked = false;

				ignoreAllChanged = false;

				OnConditionChanged( ConditionChangedEventArgs.Empty );
			}
		}
		
		private void OnAllCheckChanged( object sender, EventArgs e )
		{
			if( !ignoreAllChanged )
			{
				// Setting five boxes would otherwise raise five events; the single event after the
				// loop replaces them.
				syncingChecks = true;

				foreach( var week in Checks )
					week.Checked = allCheckBox.Checked;
				
				syncingChecks = false;

				OnConditionChanged( ConditionChangedEventArgs.Empty );
			}
		}
		
		protected override void OnConditionChanged( ConditionChangedEventArgs args )
		{
			// This also swallows events that the base or the wrapper raise while a bulk update is
			// running.
			if( !syncingChecks )
				base.OnConditionChanged( args );
		}
#endregion

#region Overrides

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
#endregion

#region Component layout

		private void InitializeComponent( )
		{
			this.allCheckBox = new CheckBox();
			this.firstCheckBox = new CheckBox();
			this.checkLayout = new FlowLayoutPanel();
			this.secondCheckBox = new CheckBox();
			this.thirdCheckBox = new CheckBox();
			this.fourthCheckBox = new CheckBox();
			this.fifthCheckBox = new CheckBox();
			this.checkLayout.SuspendLayout();
			this.SuspendLayout();
			// 
			// allCheckBox
			// 
			this.allCheckBox.AutoSize = true;
			this.allCheckBox.Location = new Point( 3, 3 );
			this.allCheckBox.Name = "m_allCheck";
			this.allCheckBox.Size = new Size( 37, 17 );
			this.allCheckBox.TabIndex = 0;
			this.allCheckBox.Text = "All";
			this.allCheckBox.UseVisualStyleBackColor = true;
			this.allCheckBox.CheckedChanged += new EventHandler( this.OnAllCheckChanged );
			// 
			// firstCheckBox
			// 
			this.firstCheckBox.AutoSize = true;
			this.firstCheckBox.Location = new Point( 3, 26 );
			this.firstCheckBox.Name = "m_firstCheck";
			this.firstCheckBox.Size = new Size( 45, 17 );
			this.firstCheckBox.TabIndex = 1;
			this.firstCheckBox.Text = "First";
			this.firstCheckBox.UseVisualStyleBackColor = true;
			// 
			// checkLayout
			// 
			this.checkLayout.AutoSize = true;
			this.checkLayout.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.checkLayout.Controls.Add( this.allCheckBox );
			this.checkLayout.Controls.Add( this.firstCheckBox );
			this.checkLayout.Controls.Add( this.secondCheckBox );
			this.checkLayout.Controls.Add( this.thirdCheckBox );
			this.checkLayout.Controls.Add( this.fourthCheckBox );
			this.checkLayout.Controls.Add( this.fifthCheckBox );
			this.checkLayout.Dock = DockStyle.Fill;
			this.checkLayout.FlowDirection = FlowDirection.TopDown;
			this.checkLayout.Location = new Point( 0, 0 );
			this.checkLayout.Name = "flowLayoutPanel1";
			this.checkLayout.Size = new Size( 131, 69 );
			this.checkLayout.TabIndex = 2;
			// 
			// secondCheckBox
			// 
			this.secondCheckBox.AutoSize = true;
			this.checkLayout.SetFlowBreak( this.secondCheckBox, true );
			this.secondCheckBox.Location = new Point( 3, 49 );
			this.secondCheckBox.Name = "m_secondCheck";
			this.secondCheckBox.Size = new Size( 63, 17 );
			this.secondCheckBox.TabIndex = 2;
			this.secondCheckBox.Text = "Second";
			this.secondCheckBox.UseVisualStyleBackColor = true;
			// 
			// thirdCheckBox
			// 
			this.thirdCheckBox.AutoSize = true;
			this.thirdCheckBox.Location = new Point( 72, 3 );
			this.thirdCheckBox.Name = "m_thirdCheck";
			this.thirdCheckBox.Size = new Size( 50, 17 );
			this.thirdCheckBox.TabIndex = 3;
			this.thirdCheckBox.Text = "Third";
			this.thirdCheckBox.UseVisualStyleBackColor = true;
			// 
			// fourthCheckBox
			// 
			this.fourthCheckBox.AutoSize = true;
			this.fourthCheckBox.Location = new Point( 72, 26 );
			this.fourthCheckBox.Name = "m_fourthCheck";
			this.fourthCheckBox.Size = new Size( 56, 17 );
			this.fourthCheckBox.TabIndex = 4;
			this.fourthCheckBox.Text = "Fourth";
			this.fourthCheckBox.UseVisualStyleBackColor = true;
			// 
			// fifthCheckBox
			// 
			this.fifthCheckBox.AutoSize = true;
			this.fifthCheckBox.Location = new Point( 72, 49 );
			this.fifthCheckBox.Name = "m_fifthCheck";
			this.fifthCheckBox.Size = new Size( 46, 17 );
			this.fifthCheckBox.TabIndex = 5;
			this.fifthCheckBox.Text = "Fifth";
			this.fifthCheckBox.UseVisualStyleBackColor = true;
			// 
			// DateTimeWeekOfMonthEditor
			// 
			this.AutoSize = true;
			this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.Controls.Add( this.checkLayout );
			this.Name = "DateTimeWeekOfMonthEditor";
			this.Size = new Size( 131, 69 );
			this.checkLayout.ResumeLayout( false );
			this.checkLayout.PerformLayout();
			this.ResumeLayout( false );
			this.PerformLayout();
		}

#endregion
	}
	
	internal partial class NotWeekOfMonthEditor : ConditionEditorBase, ICheckBoxArrayProvider
	{
		/// <summary>
		/// The child editor owns the boxes and handles the "all" logic; this class only maps them
		/// to the negated condition.
		/// </summary>
		private DateTimeWeekOfMonthEditor weekEditor;
						
		public NotWeekOfMonthEditor( )
		{
			weekEditor	= new DateTimeWeekOfMonthEditor( );

			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			
			// Forwards the child's notifications so listeners on the wrapper see every box change.
			weekEditor.ConditionChanged += this.OnEditorConditionChanged;
			
			Controls.Add( weekEditor );
		}

		CheckBox[] ICheckBoxArrayProvider.CheckBoxes { get { return weekEditor.Checks; } }
		
#region Conditon

		public override string DisplayString
		{
			get { return Resources.FilterConditionNotWeekOfMonth; }
		}
		
		protected override ITreeFieldFilteringCondition CreateCondition( )
		{
			NegatedWeekOfMonthCondition condition = new NegatedWeekOfMonthCondition( DataField );

			for( int i = 0; i < weekEditor.Checks.Length; ++i )
				condition.SetChildFlag( i, weekEditor.Checks[i].Checked );
			
			return condition;
		}

		protected override bool SetConditionProtected( ITreeFieldFilteringCondition condition )
		{
			NegatedWeekOfMonthCondition data = condition as NegatedWeekOfMonthCondition;
			if( data != null )
			{						
				for( int i = 0; i < weekEditor.Checks.Length; ++i )
					weekEditor.Checks[i].Checked = data.GetChildFlag( i );
			}
			return data != null;
		}

		protected override void CopyValuesProtected( ConditionEditorBase editor )
		{
			// The child does the copy, so the values land in the boxes this wrapper reads.
			weekEditor.CopyValues( editor );
		}

		private void OnEditorConditionChanged( object sender, ConditionChangedEventArgs args )
		{
			OnConditionChanged( args );
		}
		
#endregion
	}
}
