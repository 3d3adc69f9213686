/*
 * Implements the "not equal" filter for date-time values. The nested condition builds a date-time
 * equal condition from its own value, field, level and mandatory flag, then wraps that condition's
 * tree in Not. SetConditionProtected accepts either the nested condition or a generic DateTime
 * not-equal condition. The nested condition tracks Level through a one-property PropertyManager.
 * In both binary state and persisted form, the manager comes first and the base properties second,
 * and each reader must follow that same order.
 */
using System.IO;
using System;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	internal partial class NotEqualConditionEditor3 : TypedConditionCreator<NotEqualConditionEditor3.NotEqualDateTimeCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionNotEqual; }
		}

		/// <summary>
		/// Tries the richer nested type first and falls back to the generic DateTime form. Any
		/// other type, or null, makes both casts yield null and returns false.
		/// </summary>
		protected override bool SetConditionProtected( ITreeFieldFilteringCondition condition )
		{
			NotEqualDateTimeCondition dateTimeCondition;
			ConditionEditorBase.NotEqualCondition<DateTime> dateCond;

			dateTimeCondition = condition as NotEqualDateTimeCondition;

			if ( dateTimeCondition != null )
			{
				SetLevel( dateTimeCondition.Level );
				SetValue( dateTimeCondition.Value );
				return true;
			}

			dateCond = condition as ConditionEditorBase.NotEqualCondition<DateTime>;

			if ( dateCond != null )
			{
				// Only the value is taken from the generic form, so the editor keeps whatever
				// level it already had.
				SetValue( (VariableDateTime)dateCond.Value );
				return true;
			}

			return false;
		}

		/// <summary>
		/// Implements filtering condition editable by <see cref="NotEqualConditionEditor3" />.
		/// </summary>
		internal sealed partial class NotEqualDateTimeCondition : ConditionEditorBase.NotEqualCondition<VariableDateTime>, IDateTimeFilteringCondition, IPropertyManagerContainer
		{
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					var cond = new DateTimeEqualConditionEditor.DateTimeEqualCondition( );
					cond.Value = Value;
					cond.DataField = DataField;
					// Level is read through the explicit interface member, which shares the level
					// field with the public Level property.
					cond.Level = ( (IDateTimeFilteringCondition)this ).Level;
					cond.Mandatory = Mandatory;
					return new Not( cond.Tree );
				}
			}

			protected override bool ShowAddChildLeaves
			{
				// The tree above is complete, so no field and value leaves are added to it.
				get { return false; }
			}

			public override DataField DataField
			{
				get { return base.DataField; }
			}

			public DateTimeLevel Level
			{
				get { return level; }
				set { level = value; }
			}

			DateTimeLevel IDateTimeFilteringCondition.Level
			{
				get
				{
					return level;
				}
				set
				{
					level = value;
				}
			}

			/// <summary>
			/// Own manager state goes at offset and base state at offset + 1, index 0. The flags
			/// are ORed with the manager's, so a changed Level alone makes the condition report set
			/// or dirty.
			/// </summary>
			protected override void ResolveNestedProperties( BinaryWriter writer, int offset, int index, bool force,
				out bool isSet, out bool isDirty )
			{
				manager.SaveState( writer, offset, index );
				base.ResolveNestedProperties( writer, offset + 1, 0, force, out isSet, out isDirty );
				isSet = isSet || manager.IsAnySet;
				isDirty = isDirty || manager.IsAnyDirty;
			}

			protected override void RestorePropertyManagers( BinaryReader reader, int offset, int index, bool force )
			{
				// Must read in the same order ResolveNestedProperties wrote: own manager at offset, then base
				// properties at offset + 1.
				manager.RestoreFromState( reader, offset, index );
				base.RestorePropertyManagers( reader, offset + 1, 0, force );
			}

			/// <summary>
			/// Base and manager flags are cleared together so neither stays stale.
			/// </summary>
			protected override void ResetDirty( )
			{
				base.ResetDirty( );
				manager.ResetDirty( );
			}

			protected override void MakeSetDirty( )
			{
				base.MakeSetDirty( );
				manager.MakeSetDirty( );
			}

			/// <summary>
			/// Order is base, manager, then Level as an enum stored as ulong, and Load reads in
			/// that same sequence.
			/// </summary>
			protected override void Save( IPersistWriter writer )
			{
				base.Save( writer );

				manager.Save( writer );
				writer.WriteEnum( "Level", (ulong)( (IDateTimeFilteringCondition)this ).Level,
					typeof( DateTimeLevel ) );
			}

			protected override void Load( IPersistReader reader )
			{
				base.Load( reader );

				manager.Load( reader );
				// Bit 0 clear means a full load: a level absent from the input falls back to
				// ExactTime.
				bool resetMissing = ( (int)reader.Style & 1 ) == 0;
				bool loaded = false;

				// Level is read only when the manager allows property 0, which is "Level". loaded
				// reports whether the input actually carried it.
				if ( manager.ShouldSerialize( reader, 0 ) )
				{
					var loadedLevel = (DateTimeLevel)reader.ReadEnum( "Level", typeof( DateTimeLevel ), out loaded );
					if ( loaded )
						level = loadedLevel;
				}

				// With bit 0 set, for example, a missing Level leaves the current level untouched.
				if ( resetMissing && !loaded )
					level = DateTimeLevel.ExactTime;
			}

			static NotEqualDateTimeCondition( )
			{
				properties = new string[ ] { "Level" };
			}

			public NotEqualDateTimeCondition( )
			{
				// The manager is built over the single entry in properties.
				manager = new PropertyManager( properties, new int[ 1 ] );
			}

			private PropertyManager manager;
			private static string[ ] properties;
			private DateTimeLevel level;
		}
	}
}
