/*
 * Lets a user pick one of several filtering-condition editors for a data field, shows the chosen
 * editor, and offers a toggle that marks the condition as mandatory. Setting DataField builds the
 * editors from the field's factory list, fills the drop-down selector with one entry per editor,
 * adds each editor hidden to the editor panel and selects the first. Picking an entry switches
 * CurrentEditor, which hides the old editor, carries its values across and sizes the panel to the
 * new one. Changes from editors, the selector and the checkbox are reported through
 * ConditionChanged, while m_setting holds back some reports and value copying as the internal
 * Condition setter loads an existing condition.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SysaVo.WinForms.Internal.UI;

namespace SysaVo.WinForms.Data.Internal
{
    /// <summary>
    /// Kept out of the designer toolbox, since the control is built and fed entirely in code.
    /// </summary>
    [ToolboxItem( false )]
	public class ConditionEditorContainer : UserControl
	{
		/// <summary>
		/// Positions in the image strip cut from Resources.Mandatory; the checkbox shows one of
		/// them depending on its Checked state.
		/// </summary>
		private const int CHECKED_IMAGE_INDEX = 1;
		private const int UNCHECKED_IMAGE_INDEX = 3;
	
        /// <summary>
        /// Built once, on first access, from DataField.ConditionEditorList in list order, so
        /// DataField must be set first. Each editor's ConditionChanged is wired to EditorChanged.
        /// The cached list is kept afterwards, and index i here matches item i in the selector,
        /// which the Condition setter relies on.
        /// </summary>
        private List<ConditionEditorBase> Editors
        {
            get
            {
                if( m_editors is null )
                {
                    IList<IFilteringConditionEditorFactory> editors = DataField.ConditionEditorList;
                    m_editors = new List<ConditionEditorBase>( editors.Count );

                    foreach( IFilteringConditionEditorFactory factory in DataField.ConditionEditorList )
                    {
                        ConditionEditorBase editor = factory.CreateEditor( DataField );
                        editor.ConditionChanged += EditorChanged;
                        m_editors.Add( editor );
                    }
                }

                return m_editors;
            }
        }

        /// <summary>
        /// Reads straight from the current editor, so an editor must already be selected.
        /// </summary>
        protected ITreeFieldFilteringCondition ConditionProtected
        {
            get { return CurrentEditor.Condition; }
        }        

        /// <summary>
        /// The setter writes only when the value differs, updating both the checkbox and the
        /// current editor. Changing Checked raises CheckedChanged, so CheckBoxCheckChanged also
        /// swaps the icon and, unless m_setting, raises ConditionChanged.
        /// </summary>
        public bool Mandatory
        {
            get { return m_mandatoryCheckBox.Checked; }
            set
            {
                if( m_mandatoryCheckBox.Checked != value )
                {
                    m_mandatoryCheckBox.Checked = m_condition.Mandatory = value;
                }
            }
        }

        public bool Immediate
        {
            get { return CurrentEditor.Immediate; }
        }

        /// <summary>
        /// Hands back one reused container object whose Condition is refreshed from the current
        /// editor on every read, or null when no editor is selected.
        /// </summary>
        public TreeFieldFilteringConditionContainer Condition
        {
            get
            {
                if( m_editorContainer is null )
                {
                    m_editorContainer = new TreeFieldFilteringConditionContainer();
                }

                m_editorContainer.Condition = CurrentEditor is null ? null : CurrentEditor.Condition;
                return m_editorContainer;
            }
            // Loads an existing condition with m_setting raised, so DataFieldSet skips its
            // automatic selection. Each editor is then offered the condition in order, and the
            // first that accepts it is selected through the selector, which runs
            // ConditionListChanged and the CurrentEditor setter. If none accepts, no editor gets
            // selected.
            internal set
            {
                m_setting = true;
                m_editorContainer = value;
                DataField = value.DataField;
                for( int i = 0; i < Editors.Count; i++ )
                {
                    ConditionEditorBase editor = Editors[i];
                    if( editor.SetCondition( value.Condition ) )
                    {
                        m_conditionTypeSelector.SelectedIndex = i;
                        // Copies the newly selected editor's mandatory flag onto the checkbox.
                        Mandatory = m_condition.Mandatory;
                        break;
                    }
                }
                m_setting = false;
            }
        }
        
        /// <summary>
        /// Assigning reruns DataFieldSet even when the same field is given again.
        /// </summary>
        public DataField DataField
        {
            get { return m_dataField; }
            set
            {
                m_dataField = value;
                DataFieldSet();
            }
        }
    
        /// <summary>
        /// Events are forwarded whatever their sender, but only once an editor is selected; the
        /// shared container first takes the current editor's condition.
        /// </summary>
        private void EditorChanged( object sender, ConditionChangedEventArgs e )
        {
            if( CurrentEditor is object )
            {
                if( m_editorContainer is null )
                {
                    m_editorContainer = new TreeFieldFilteringConditionContainer();
                }
                m_editorContainer.Condition = CurrentEditor.Condition;
                OnConditionChanged( e );
            }
        }  
        
        /// <summary>
        /// Order matters: Initialize creates the panels that SetColors then fills with the checkbox
        /// and selector.
        /// </summary>
        public ConditionEditorContainer()
		{
			Initialize();
			SetColors();
		}
        
        /// <summary>
        /// Worked case, user switches from editor A to B: A is hidden, B.CopyValues(A) runs, B
        /// takes A's mandatory flag, B is shown, the panel takes B's height and the container takes
        /// B's condition; ConditionListChanged then raises the event. While m_setting, nothing is
        /// copied and the event is raised here instead, because ConditionListChanged holds it back.
        /// On the first selection the checkbox follows the editor's flag.
        /// </summary>
        private ConditionEditorBase CurrentEditor
        {
            get { return m_condition; }
            set
            {
                if( value != m_condition )
                {
                    SuspendLayout();
                    ConditionEditorBase previous = m_condition;
                    m_condition = value;
                    if( previous is null )
                    {
                        Mandatory = value.Mandatory;
                    }
                    else
                    {
                        previous.Visible = false;
                        if( !m_setting )
                        {
                            value.CopyValues( previous );
                            value.Mandatory = previous.Mandatory;
                        }
                    }
                    m_condition.Visible = true;
				    // The panel follows the editor's height so the AutoSize layout grows or
				    // shrinks the whole control.
				    m_editorContainerPanel.Height = m_condition.Height;
                    if( m_editorContainer is null )
                    {
                        m_editorContainer = new TreeFieldFilteringConditionContainer();
                    }
                    if( !m_setting )
                    {
                        m_editorContainer.Condition = m_condition.Condition;
                    }
                    ResumeLayout( true );
                    if( m_setting )
                    {
                        OnConditionChanged( ConditionChangedEventArgs.Empty );
                    }
                }
            }
        }
        
        /// <summary>
        /// Re-parenting and parent colour changes both re-apply the parent's background.
        /// </summary>
        protected override void OnParentChanged( EventArgs e )
        {
            base.OnParentChanged( e );
			SetInternalColors();
        }

        protected override void OnParentBackColorChanged( EventArgs e )
        {
			base.OnParentBackColorChanged( e );
			SetInternalColors();
        }
        
        /// <summary>
        /// Gives the checkbox the control's background in every state, so only its icon stands out,
        /// with a distinct border on hover; the selector matches too.
        /// </summary>
        private void SetInternalColors()
		{
			if( Parent is object )
			{
				BackColor = Parent.BackColor;
			}
			m_mandatoryCheckBox.BackColor = BackColor;
			m_mandatoryCheckBox.CheckedMouseOverBackColor = m_mandatoryCheckBox.CheckedMouseDownBackColor = BackColor;
			m_mandatoryCheckBox.UnCheckedMouseDownBackColor = m_mandatoryCheckBox.UnCheckedMouseOverBackColor  = BackColor;
			m_mandatoryCheckBox.CheckedBackColor = m_mandatoryCheckBox.UnCheckedBackColor = BackColor;
			m_mandatoryCheckBox.UnCheckedBorderColor = m_mandatoryCheckBox.CheckedBorderColor = BackColor;
			m_mandatoryCheckBox.UnCheckedMouseOverBorderColor = m_mandatoryCheckBox.CheckedMouseOverBorderColor = SysaVo.WinForms.Internal.MenuColors.MenuBorderSeparatorLight;
			m_mandatoryCheckBox.UnCheckedMouseOverBorderColor = m_mandatoryCheckBox.CheckedMouseOverBorderColor = ControlStyleUtils.BorderHoverColor;

			m_conditionTypeSelector.BackColor = this.BackColor;
			m_conditionTypeSelector.FlatAppearance.MouseOverBackColor = this.BackColor;
		}
		
		/// <summary>
		/// Builds the mandatory checkbox with its image strip and the condition-type drop-down, and
		/// places each in its panel.
		/// </summary>
		private void SetColors()
		{
			ImageList imageList = new ImageList();
			imageList.ColorDepth = ColorDepth.Depth32Bit;
			imageList.Images.AddStrip( Resources.Mandatory );
            m_mandatoryCheckBox = new ImageTextCheckBox();
			m_mandatoryCheckBox.ImageList = imageList;
			// Starts on the unchecked image, the same index as UNCHECKED_IMAGE_INDEX.
			m_mandatoryCheckBox.ImageIndex = 3;
			m_mandatoryCheckBox.AutoCheck = true;
			m_mandatoryCheckBox.AutoSize = true;
			m_mandatoryCheckBox.TextImageRelation = TextImageRelation.Overlay;
			m_mandatoryCheckBox.ImageAlign = ContentAlignment.MiddleCenter;
			m_mandatoryPanel.Controls.Add( m_mandatoryCheckBox );
			// Read after the checkbox has auto-sized, so the panel fits it.
			m_mandatoryPanel.Size = m_mandatoryCheckBox.Size;
			m_mandatoryCheckBox.CheckedChanged += new EventHandler( CheckBoxCheckChanged );

			m_conditionTypeSelector = new DropDownImageButton();
			m_conditionTypeSelector.AlwaysPaintBorderAndArrow = false;
			m_conditionTypeSelector.BackColorChanged += new EventHandler( ButtonBackColorChanged );
			m_conditionTypePanel.Controls.Add( m_conditionTypeSelector );
			m_conditionTypeSelector.Size = m_conditionTypePanel.Size;
			SetInternalColors();
		}
		
		/// <summary>
		/// The selector is disabled when there is one editor or none. Items are rebuilt in Editors
		/// order; removing the handler before adding it keeps a single subscription across repeated
		/// calls.
		/// </summary>
		private void RefreshEditorContainer()
		{
			bool enabled = Editors.Count > 1;
			m_conditionTypeSelector.Enabled = enabled;
			m_conditionTypeSelector.Items.Clear();
			
			foreach( ConditionEditorBase editor in Editors )
			{
				DropDownButtonOption item = new DropDownButtonOption();
				item.Value = editor;
				item.Text = editor.DisplayString;
				m_conditionTypeSelector.Items.Add( item );
			}
			m_conditionTypeSelector.SelectedValueChanged -= new EventHandler( ConditionListChanged );
			m_conditionTypeSelector.SelectedValueChanged += new EventHandler( ConditionListChanged );
		}
		
		/// <summary>
		/// A null or non-editor selection leaves the current editor unchanged. While m_setting the
		/// event is left to the CurrentEditor setter.
		/// </summary>
		private void ConditionListChanged( object sender, EventArgs e )
		{
            ConditionEditorBase currentEditor = m_conditionTypeSelector.SelectedValue as ConditionEditorBase;
            if( currentEditor is object )
            {
                CurrentEditor = currentEditor;
            }
            
            if( !m_setting )
            {
                OnConditionChanged( ConditionChangedEventArgs.Empty );
            }
		}
		
		/// <summary>
		/// The icon always follows Checked; the current editor's flag is updated and the change
		/// reported only outside a load.
		/// </summary>
		private void CheckBoxCheckChanged( object sender, EventArgs e )
		{
            ImageTextCheckBox checkBox = m_mandatoryCheckBox;
            checkBox.ImageIndex = m_mandatoryCheckBox.Checked ? CHECKED_IMAGE_INDEX : UNCHECKED_IMAGE_INDEX;
            if( !m_setting )
            {
                m_condition.Mandatory = m_mandatoryCheckBox.Checked;
                
                OnConditionChanged( ConditionChangedEventArgs.Empty );
            }
		}		
		
		/// <summary>
		/// The handler is copied to a local first so a concurrent removal cannot null it between
		/// the check and the call.
		/// </summary>
		protected virtual void OnConditionChanged( ConditionChangedEventArgs args )
		{
            ConditionChangedEventHandler handler = ConditionChangedHandler;
            if( handler is object )
            {
                handler( this, args );
            }
		}
		
		/// <summary>
		/// Every editor is added hidden and without margin. With no current editor and no load
		/// running, the first pass selects index 0, after which CurrentEditor is set and later
		/// passes skip this. An empty editor list selects nothing.
		/// </summary>
		protected void DataFieldSet()
		{
			RefreshEditorContainer();
			for( int i = 0; i < Editors.Count; i++ )
			{
				ConditionEditorBase editor = Editors[i];
				editor.Visible = false;
				editor.Margin = new Padding( 0 );
				m_editorContainerPanel.Controls.Add( editor );
                if( CurrentEditor is null && !m_setting )
                {
                    m_conditionTypeSelector.SelectedIndex = i;
                }
			}
		}
		
		/// <summary>
		/// Add and remove swap the delegate with CompareExchange and retry whenever another thread
		/// changed the field between the read and the swap.
		/// </summary>
		public event ConditionChangedEventHandler ConditionChanged
		{
			add
			{
				ConditionChangedEventHandler comparand = ConditionChangedHandler;
				ConditionChangedEventHandler original;
				do
				{
					original = comparand;
					ConditionChangedEventHandler newEvent = (ConditionChangedEventHandler)Delegate.Combine( original, value );
					comparand = System.Threading.Interlocked.CompareExchange<ConditionChangedEventHandler>( ref ConditionChangedHandler, newEvent, original );
				} while( (object)comparand != original);
			}
			remove
			{
				ConditionChangedEventHandler comparand = ConditionChangedHandler;
				ConditionChangedEventHandler original;
				do
				{
					original = comparand;
					ConditionChangedEventHandler newEvent = (ConditionChangedEventHandler)Delegate.Remove( original, value );
					comparand = System.Threading.Interlocked.CompareExchange<ConditionChangedEventHandler>( ref ConditionChangedHandler, newEvent, original );
				} while( (object)comparand != original);
			}
		}
		
        /// <summary>
        /// m_components is disposed only when disposing and when it is set.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && m_components is object )
            {
                m_components.Dispose();
            }
            base.Dispose( disposing );
        }
        
		/// <summary>
		/// Flows three panels left to right: selector panel 139 wide at x 0, editor panel 210 wide
		/// at x 143 (4 px margins), mandatory panel 16 wide at x 357. Worked widths: 139 + 4 + 210
		/// + 4 = 357, and 357 + 16 = 373. Height 23 plus top and bottom padding of 2 gives 27.
		/// </summary>
		private void Initialize()
		{
			m_editorContainerPanel = new FlowLayoutPanel();
			m_contentPanel = new FlowLayoutPanel();
			m_conditionTypePanel = new Panel();
			m_mandatoryPanel = new Panel();
			m_contentPanel.SuspendLayout();
			SuspendLayout();
			m_editorContainerPanel.Location = new Point( 143, 0 );
			m_editorContainerPanel.Margin = new Padding( 4, 0, 4, 0 );
			m_editorContainerPanel.Name = "m_editorContainer";
			m_editorContainerPanel.Size = new Size( 210, 23 );
			m_editorContainerPanel.TabIndex = 1;
			m_contentPanel.AutoSize = true;
			m_contentPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			m_contentPanel.Controls.Add( m_conditionTypePanel );
			m_contentPanel.Controls.Add( m_editorContainerPanel );
			m_contentPanel.Controls.Add( m_mandatoryPanel );
			m_contentPanel.Location = new Point( 0, 2 );
			m_contentPanel.Margin = new Padding( 0 );
			m_contentPanel.Name = "m_contentPanel";
			m_contentPanel.Size = new Size( 373, 23 );
			m_contentPanel.TabIndex = 2;
			m_conditionTypePanel.Location = new Point( 0, 0 );
			m_conditionTypePanel.Margin = new Padding( 0 );
			m_conditionTypePanel.Name = "m_conditionTypePanel";
			m_conditionTypePanel.Size = new Size( 139, 23 );
			m_conditionTypePanel.TabIndex = 3;
			m_mandatoryPanel.Location = new Point( 357, 0 );
			m_mandatoryPanel.Margin = new Padding( 0 );
			m_mandatoryPanel.Name = "m_mandatoryPanel";
			m_mandatoryPanel.Size = new Size( 16, 16 );
			m_mandatoryPanel.TabIndex = 2;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Controls.Add( m_contentPanel );
			Margin = new Padding( 0 );
			Name = "ConditionEditorContainer";
			Padding = new Padding( 0, 2, 0, 2 );
			Size = new Size( 373, 27 );
			m_contentPanel.ResumeLayout( false );
			ResumeLayout( false );
			PerformLayout();
		}
		
		/// <summary>
		/// Pins the selector's background back to the control's whenever something else changes it.
		/// </summary>
		private void ButtonBackColorChanged( object sender, EventArgs e )
		{
			m_conditionTypeSelector.BackColor = this.BackColor;
		}
		
        /// <summary>
        /// Passes a received condition change on as this control's own ConditionChanged, with the
        /// same arguments.
        /// </summary>
        private void ForwardConditionChanged( object sender, ConditionChangedEventArgs e )
        {
            OnConditionChanged( e );
	    }
    
		private System.Collections.Generic.List<ConditionEditorBase> m_editors;
		private ConditionEditorBase m_condition;
		/// <summary>
		/// The single container object handed back by the Condition getter.
		/// </summary>
		private TreeFieldFilteringConditionContainer m_editorContainer;
        private DataField m_dataField;
		/// <summary>
		/// True only while the internal Condition setter runs.
		/// </summary>
		private bool m_setting;
		private ImageTextCheckBox m_mandatoryCheckBox;
		private DropDownImageButton m_conditionTypeSelector;
		/// <summary>
		/// Backing delegate for ConditionChanged, swapped atomically by its add and remove.
		/// </summary>
		private ConditionChangedEventHandler ConditionChangedHandler;
		
		private System.ComponentModel.IContainer m_components;
		private FlowLayoutPanel m_editorContainerPanel;
		private FlowLayoutPanel m_contentPanel;
		private Panel m_mandatoryPanel;
		private Panel m_conditionTypePanel;
	}
}
