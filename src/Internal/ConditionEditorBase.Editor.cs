/*
 * A Windows Forms user control base that edits one filtering condition for a data field, with a
 * generic condition class that holds one typed value. New editors come from the factory interface
 * by instantiating the runtime type, then get a field and are marked mandatory. Any change
 * notification drops the cached condition, so the next read of Condition rebuilds it through
 * CreateCondition and applies the current Mandatory flag. The typed condition keeps its value next
 * to a property manager, and that manager is saved, restored, persisted and loaded together with
 * the base condition's state.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Expressions.Internal;
using SysaVo.WinForms.Internal;
using System.IO;
using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

namespace SysaVo.WinForms.Data.Internal
{
	[ToolboxItem( false )]
	public partial class ConditionEditorBase : UserControl, IFilteringConditionEditorFactory
	{
		#region Internals

		private DataField			dataField;
		private bool						isMandatory;
		private ITreeFieldFilteringCondition		condition;
		private ConditionChangedEventHandler		conditionChangedHandler;

		/// <summary>
		/// The field is assigned before Mandatory, so DataFieldSet runs first. A fresh instance
		/// starts with Mandatory false, so setting it to true raises a change on the new editor
		/// before any caller can subscribe.
		/// </summary>
		ConditionEditorBase IFilteringConditionEditorFactory.CreateEditor( DataField field )
		{
			ConditionEditorBase	result = CreateEditorProtected();

			result.DataField = field;	result.Mandatory = true;
			return result;
		}

		private bool			immediate;

		internal bool Immediate
		{
			get { return immediate; }
			set { immediate = value; }
		}

		internal void RaiseConditionChanged()
		{
			OnConditionChanged( ConditionChangedEventArgs.Empty );
		}

		#endregion

		#region Events

		/// <summary>
		/// The cache is cleared before handlers run, so a handler that reads Condition gets a
		/// rebuilt condition. The handler is copied to a local so that a concurrent removal between
		/// the null check and the call cannot leave a null delegate to invoke.
		/// </summary>
		protected virtual void OnConditionChanged( ConditionChangedEventArgs args )
		{
			condition = null;

			ConditionChangedEventHandler	handler = conditionChangedHandler;

			if( handler != null )
				handler( this, args );
		}

		#endregion

		#region Public specifics

		[Browsable(false)][DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ITreeFieldFilteringCondition Condition
		{
			// The condition is built lazily and kept until the next change notification. Mandatory
			// is reapplied on every read, so the condition tracks the editor's flag even if the
			// flag changed after it was built.
			get
			{
				if( condition == null )
					condition = CreateCondition();

				condition.Mandatory = Mandatory;
				return condition;
			}
		}

		protected virtual ITreeFieldFilteringCondition CreateCondition()
		{
			return null;
		}

		protected virtual ConditionEditorBase CreateEditorProtected()
		{
			Type	type = this.GetType();
			
			// Requires a public parameterless constructor on the concrete subclass, otherwise
			// Activator throws.
			return (ConditionEditorBase) Activator.CreateInstance( type );
		}

		public bool Mandatory
		{
			get { return isMandatory; }
			set
			{
				if( isMandatory != value )
				{
					isMandatory = value;	OnConditionChanged( ConditionChangedEventArgs.Empty );
				}
			}
		}

		public virtual DataField DataField
		{
			get { return dataField; }
			set
			{
				dataField = value;
				// Assigning null stores it without calling the DataFieldSet hook.
				if( value != null )
					DataFieldSet();
			}
		}

		public virtual string DisplayString
		{
			get { return null; }
		}

		public void CopyValues( ConditionEditorBase editor )
		{
			Mandatory = editor.Mandatory;
			CopyValuesProtected( editor );
		}

		protected virtual void CopyValuesProtected( ConditionEditorBase editor )
		{
		}

		/// <summary>
		/// The incoming Mandatory flag is copied only when the subclass accepts the condition. With
		/// the base SetConditionProtected, which returns false, the editor is left unchanged.
		/// </summary>
		public bool SetCondition( ITreeFieldFilteringCondition condition )
		{
			bool	result = SetConditionProtected( condition );

			if( result )
				Mandatory = condition.Mandatory;

			return result;
		}

		protected virtual bool SetConditionProtected( ITreeFieldFilteringCondition condition )
		{
			return false;
		}

		protected virtual void DataFieldSet()
		{
		}

		public event ConditionChangedEventHandler ConditionChanged
		{
			// Lock-free add: the combined delegate is published only if the field still holds the
			// value read; if another thread swapped it meanwhile, the loop recombines from the new
			// value and retries.
			add
			{
				for( ;; )
				{
					ConditionChangedEventHandler	value1 = conditionChangedHandler;

					ConditionChangedEventHandler	value2 = (ConditionChangedEventHandler) Delegate.Combine( value1, value );

					if( value1 == System.Threading.Interlocked.CompareExchange(
														ref conditionChangedHandler, value2, value1 ) )
						return;
				}
			}

			remove
			{
				for( ;; )
				{
					ConditionChangedEventHandler	value1 = conditionChangedHandler;

					ConditionChangedEventHandler	value2 = (ConditionChangedEventHandler) Delegate.Remove( value1, value );

					if( value1 == System.Threading.Interlocked.CompareExchange(
														ref conditionChangedHandler, value2, value1 ) )
						return;
				}
			}
		}

		#endregion

		#region EqualFilteringCondition

		public class EqualFilteringCondition<T> : TypedTreeFieldFilteringCondition<T>
		{
			#region Construction

			public EqualFilteringCondition() : base() {}
			public EqualFilteringCondition( DataField field, T value ) : base( field, value ) { }

			#endregion

			#region TreeProtected property definition

			protected override IOperand<bool> TreeProtected
			{
				get
				{
					// A new operation node for the "equal" operation on T is built on every read.
					return (IOperand<bool>) OperationBuilder.BuildOperation( "equal", typeof(T) );
				}
			}
			#endregion
		}

		#endregion
	}

	public abstract class TypedTreeFieldFilteringCondition<T> : TreeFieldFilteringCondition, ITypedTreeFieldFilteringCondition<T>
	{
		#region Construction

		protected TypedTreeFieldFilteringCondition() {}

		public TypedTreeFieldFilteringCondition( DataField field, T value ) : base( field )
		{
			Value = value;
		}

		#endregion

		#region Public members

		public T Value
		{
			get { return value; }
			set
			{
				// The stored value is whatever the property manager returns for slot
				// Defaults.Zero, the slot named "Value". The condition is then flagged as changed.
				this.value = protoValue.Set( value, Defaults.Zero );
				ConditionChanged = true;
			}
		}

		#endregion

		#region Public members implementation

		protected sealed override void AddChildLeaves( IOperand<bool> tree )
		{
			tree.AddChild( FieldLeaf );
			// Children are added in a fixed order: the field leaf first, then the leaf built from
			// Value.
			tree.AddChild( DataField.CreateLeafOperand( Value ) );
		}

		#endregion

		#region Protected members

		[CLSCompliant( false )]
		protected override void ResolveNestedProperties( BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
		{
			// This manager is saved at the given level and index before the base call, which uses
			// level + 1 and index 0. RestorePropertyManagers must read back in the same order.
			protoValue.SaveState( savedPropertyManagers, level, index );
			base.ResolveNestedProperties( savedPropertyManagers, level + 1, 0/*index of protoValue*/, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty );
			isAnyPropertySet |= protoValue.IsAnySet;
			isAnyPropertyDirty |= protoValue.IsAnyDirty;
		}

		[CLSCompliant( false )]
		protected override void RestorePropertyManagers( BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations )
		{
			protoValue.RestoreFromState( savedPropertyManagers, level, index);
			base.RestorePropertyManagers( savedPropertyManagers, level + 1, 0/*index of protoValue*/, reverseOperations );
		}

		protected override void ResetDirty()
		{
			base.ResetDirty();	protoValue.ResetDirty();
		}

		protected override void MakeSetDirty()
		{
			base.MakeSetDirty();	protoValue.MakeSetDirty();
		}

		[CLSCompliant( false )]
		protected override void Save( IPersistWriter writer )
		{
			base.Save( writer );
			protoValue.Save( writer );
			writer.WriteGeneric( "Value", value, typeof( T ) );
		}

		[CLSCompliant( false )]
		protected override void Load( IPersistReader reader )
		{
			base.Load( reader );
			protoValue.Load( reader );

			// Binary mode means the ApplyProperties style bit is clear.
			bool	isBinary = ( reader.Style & PersistStyle.ApplyProperties ) == 0;
			bool	isRead = false;

			if( protoValue.ShouldSerialize( reader, Defaults.Zero ) )
			{
				T	readValue = (T) reader.ReadGeneric( "Value", typeof( T ), value, out isRead );
				if( isRead )
					this.value = readValue;
			}

			// In binary mode, a value that was not read is reset to default(T) rather than keeping
			// the old one. When properties are applied, the existing value is kept.
			if( isBinary && !isRead )
				value = default( T );
		}

		#endregion

		#region Private members

		private T	value;
		private static readonly string[]	propertyNames;
		/// <summary>
		/// The static constructor runs before instance field initializers, so propertyNames is
		/// already filled here.
		/// </summary>
		private PropertyManager	protoValue = new PropertyManager( propertyNames, new int[] { Defaults.Zero } );
		private PropertyManager.ContainerCollection DynamicProperties_get()
		{
			return null;
		}

		static TypedTreeFieldFilteringCondition()
		{
			propertyNames = new string[] { "Value" };
		}

		private static class Defaults
		{
			public const int Zero = 0;
		}

		#endregion
	}
}
