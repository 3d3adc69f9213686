/*
 * Implements the negation of a week-of-month filter. The nested condition holds an inner
 * week-of-month condition, creates it on first use from its own DataField, and returns Not of the
 * inner tree. Checkbox flags are read and written by index straight through the inner condition.
 * For state tracking, the condition's own manager comes at offset, base properties at offset + 1
 * index 0, and the inner condition at offset + 1 index 1. Load mirrors Save, and a full load
 * without InnerCondition drops the inner condition.
 */
using System.IO;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	internal partial class NotWeekOfMonthEditor : ConditionEditorBase, ICheckBoxArrayProvider
	{
		/// <summary>
		/// Implements the negation of a <see cref="DateTimeWeekOfMonthEditor.WeekOfMonthCondition" />.
		/// </summary>
		[System.Reflection.DefaultMember( "Item" )]
		internal sealed partial class NegatedWeekOfMonthCondition : TreeFieldFilteringCondition, IPropertyManagerContainer
		{
			/// <summary>
			/// Both constructors build the same one-property manager over properties.
			/// </summary>
			private NegatedWeekOfMonthCondition( )
			{
				manager = new PropertyManager( properties, new int[ 1 ] );
			}

			/// <summary>
			/// Initializes a new instance of the negated week of month condition.
			/// </summary>
			/// <param name="dataField">The <see cref="DataField" /> to compare.</param>
			public NegatedWeekOfMonthCondition( DataField dataField )
				: base( dataField )
			{
				manager = new PropertyManager( properties, new int[ 1 ] );
			}

			/// <summary>
			/// Because inner is created lazily, a condition whose inner was cleared by Load gets a
			/// fresh one here from the current DataField.
			/// </summary>
			private DateTimeWeekOfMonthEditor.WeekOfMonthCondition GetInnerCondition( )
			{
				if ( inner == null )
					inner = new DateTimeWeekOfMonthEditor.WeekOfMonthCondition( DataField );
				return inner;
			}

			protected override IOperand<bool> TreeProtected
			{
				get
				{
					return new Not( GetInnerCondition( ).Tree );
				}
			}

			protected override bool ShowAddChildLeaves
			{
				// The negated tree is complete, so no field and value leaves are added to it.
				get { return false; }
			}

			/// <summary>
			/// Intentionally empty: ShowAddChildLeaves is false, and the negated tree is already
			/// complete.
			/// </summary>
			protected override void AddChildLeaves( IOperand<bool> operand )
			{
			}

			/// <summary>
			/// The index goes unchanged to the inner condition, which owns any range rules.
			/// </summary>
			public bool GetChildFlag( int index )
			{
				return GetInnerCondition( ).IsWeekSelected( index );
			}

			public void SetChildFlag( int index, bool value )
			{
				GetInnerCondition( ).SetWeekSelected( index, value );
			}

			public System.Collections.Generic.List<int> GetInnerIndices( )
			{
				return GetInnerCondition( ).GetSelectedWeeks( );
			}

			/// <summary>
			/// This reads inner directly rather than calling GetInnerCondition, so the collection
			/// gets whatever inner holds at that moment, even null. A new collection is built on
			/// every call.
			/// </summary>
			private SysaVo.WinForms.Internal.PropertyManager.ContainerCollection CreateContainers( )
			{
				var result = new PropertyManager.ContainerCollection( 1 );
				result.Add( inner, 0 );
				return result;
			}

			protected override void ResolveNestedProperties( BinaryWriter writer, int offset, int index, bool force,
				out bool isSet, out bool isDirty )
			{
				manager.SaveState( writer, offset, index );
				base.ResolveNestedProperties( writer, offset + 1, 0, force, out isSet, out isDirty );
				// The inner condition's state follows the base at offset + 1, index 1. manager is
				// passed by ref, and the isSet and isDirty results from the base are accumulated
				// rather than replaced.
				CreateContainers( ).ResolveNestedProperties( ref manager, writer, offset + 1, 1, force,
					ref isSet, ref isDirty );
			}

			protected override void RestorePropertyManagers( BinaryReader reader, int offset, int index, bool force )
			{
				manager.RestoreFromState( reader, offset, index );
				base.RestorePropertyManagers( reader, offset + 1, 0, force );
				// Reads in the order ResolveNestedProperties wrote: own manager, base, then inner.
				CreateContainers( ).RestorePropertyManagers( ref manager, reader, offset + 1, 1, force );
			}

			/// <summary>
			/// These explicit interface members forward to the protected overrides, so interface
			/// callers also reach the inner condition.
			/// </summary>
			void IPropertyManagerContainer.RestorePropertyManagers( BinaryReader reader, int offset, int index, bool force )
			{
				RestorePropertyManagers( reader, offset, index, force );
			}

			protected override void ResetDirty( )
			{
				base.ResetDirty( );
				CreateContainers( ).ResetDirty( ref manager );
			}

			void IPropertyManagerContainer.ResetDirty( )
			{
				ResetDirty( );
			}

			protected override void MakeSetDirty( )
			{
				base.MakeSetDirty( );
				CreateContainers( ).MakeSetDirty( ref manager );
			}

			void IPropertyManagerContainer.MakeSetDirty( )
			{
				MakeSetDirty( );
			}

			protected override void Save( IPersistWriter writer )
			{
				base.Save( writer );

				manager.Save( writer );
				// Written after the manager state to match Load, with inner passed as it stands.
				writer.WriteObject( "InnerCondition", inner, typeof( DateTimeWeekOfMonthEditor.WeekOfMonthCondition ) );
			}

			protected override void Load( IPersistReader reader )
			{
				bool resetMissing;
				bool innerLoaded;
				DateTimeWeekOfMonthEditor.WeekOfMonthCondition loadedInner;

				base.Load( reader );

				manager.Load( reader );
				var style = reader.Style;
				// Bit 0 clear means a full load, in which anything absent from the input is reset.
				resetMissing = ( (int)style & 1 ) == 0;
				innerLoaded = false;

				if ( manager.ShouldSerialize( reader, 0 ) )
				{
					// The current inner is handed to ReadObject, and the result replaces inner
					// only when innerLoaded is true.
					loadedInner = (DateTimeWeekOfMonthEditor.WeekOfMonthCondition)reader.ReadObject( "InnerCondition", inner,
						typeof( DateTimeWeekOfMonthEditor.WeekOfMonthCondition ), out innerLoaded );

					if ( innerLoaded )
						inner = loadedInner;
				}

				// Clearing inner makes the next GetInnerCondition call build a new one.
				if ( resetMissing && !innerLoaded )
					inner = null;
			}

			static NegatedWeekOfMonthCondition( )
			{
				// Index 0 is "InnerCondition", the property checked by ShouldSerialize(reader, 0).
				properties = new string[ ] { "InnerCondition" };
			}

			private PropertyManager manager;
			private static string[ ] properties;
			private DateTimeWeekOfMonthEditor.WeekOfMonthCondition inner;
		}
	}
}
