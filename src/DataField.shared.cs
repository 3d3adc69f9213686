/*
 * Restores a DataField's settings from an IPersistReader and provides the designer's
 * ShouldSerialize/Reset pair for DataPath. Each property has a fixed slot index, 0 to 21, shared
 * by propertyManager.IsSet, Set, Reset and ShouldSerialize, so a slot number must stay the same
 * across all of these calls. Load first hands the reader to propertyManager, then reads each
 * property only when ShouldSerialize allows its slot, and finally reads events. Bit 0 of the
 * reader's style picks the mode: in full mode a property that was not read is reset to its
 * default, while in the other mode it keeps its current value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	#region class DataField

    public abstract partial class DataField: IPersistable, IStringIndexed, IComparer, IStringAmbient, IDataFieldEx, IPropertyManagerContainer 
    {
        #region DataPath

        /// <include file='Comments.xml' path='Comments/*[ @name="DataField-ShouldSerializeDataPath" ]/node()'/>
        private bool ShouldSerializeDataPath()
        {
            // WinForms designer reflection finds this private method by its name pattern; the
            // answer depends only on propertyManager's record for slot 1, the same slot Load uses
            // for DataPath.
            return propertyManager.IsSet( 1 );
        }

        /// <include file='Comments.xml' path='Comments/*[ @name="DataField-ResetDataPath" ]/node()'/>
		[EditorBrowsable( EditorBrowsableState.Never )]
        public void ResetDataPath()
        {
            // Resetting goes through the manager with null as the default, and the field takes
            // whatever Reset returns for slot 1, so the field and the manager's record for that
            // slot stay in step.
            dataPath = propertyManager.Reset<string>( 1, null );
        }
        #endregion

		#region IPersistable implementation
		/// <include file='Comments.xml' path='Comments/*[ @name="DataField-Load" ]/node()'/>
		[CLSCompliant( false )]
		protected virtual void Load( IPersistReader reader )
		{
            bool loading;

            // This runs before any ShouldSerialize check below, so every per-slot decision is made
            // after the manager has processed this reader.
            this.propertyManager.Load( reader );

            var style = reader.Style;
            // A clear bit 0 means full mode: for example, style value 2 gives 2 & 1 = 0, so it is
            // full mode, while 3 gives 1, so missing properties are left unchanged.
            var fullMode = ((int)style & 1) == 0;

            // The flag is cleared before each block so that a true value from the previous
            // property cannot stop this property from being reset when its slot is skipped or its
            // read fails.
            loading = false;
            if( propertyManager.ShouldSerialize( reader, 0 ) )
            {
                Type type = null;
                loading = reader.Read( "Type", ref type );
                if( loading )
                {
                    // Type is assigned straight to the field and not through propertyManager.Set,
                    // unlike most properties below.
                    this.type = type;
                }
            }
            if( fullMode && !loading )
            {
                // In full mode a missing Type is cleared directly to null, with no Reset method
                // involved.
                this.type = null;
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 1 ) )
            {
                string dataPath = null;
                loading = reader.Read( "DataPath", ref dataPath );
                if( loading )
                {
                    // Set<T>(value, slot) returns the value to store; the slot must match the one
                    // used by ShouldSerializeDataPath and ResetDataPath.
                    this.dataPath = propertyManager.Set<string>( dataPath, 1 );
                }
            }
            if( fullMode && !loading )
            {
                // The reset goes through ResetDataPath, so it gets the same null default and
                // slot-1 handling as a designer reset.
                ResetDataPath();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 2 ) )
            {
                var visible = false;
                loading = reader.Read( "Visible", ref visible );
                if( loading )
                {
                    this.visible = propertyManager.Set<bool>( visible, 2 );
                }
            }
            if( fullMode && !loading )
            {
                ResetVisible();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 3 ) )
            {
                string displayName = null;
                loading = reader.Read( "DisplayName", ref displayName );
                if( loading )
                {
                    this.displayName = propertyManager.Set<string>( displayName, 3 );
                }
            }
            if( fullMode && !loading )
            {
                ResetDisplayName();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 4 ) )
            {
                // The current parentField is passed in as the existing object, and whether a value
                // was actually read is reported through the out flag rather than by the return
                // value.
                var parentField = (DataField)reader.ReadObject( "ParentField", this.parentField, null, out loading );
                if( loading )
                {
                    this.parentField = propertyManager.Set<DataField>( parentField, 4 );
                }
            }
            if( fullMode && !loading )
            {
                // There is no ResetParentField call here; the reset is done inline through slot 4
                // with a null default.
                this.parentField = propertyManager.Reset<DataField>( 4, null );
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 5 ) )
            {
                // ReadEnum returns an untyped value, which is unboxed through int before the cast
                // to SortDirection.
                var sortDirection = (SortDirection)(int)reader.ReadEnum( "SortDirection", typeof(SortDirection), out loading );
                if( loading )
                {
                    this.sortDirection = propertyManager.Set<SortDirection>( sortDirection, 5 );
                }
            }
            if( fullMode && !loading )
            {
                ResetSortDirection();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 6 ) )
            {
                var sortingExpression = (IDataFieldSortingExpression)reader.ReadObject( "SortingExpression", this.sortingExpression, null, out loading );
                if( loading )
                {
                    // The sorting expression bypasses propertyManager.Set, so slot 6 guards only
                    // the read, and full mode clears the field straight to null.
                    this.sortingExpression = sortingExpression;
                }
            }
            if( fullMode && !loading )
            {
                this.sortingExpression = null;
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 7 ) )
            {
                var isMeasure = false;
                loading = reader.Read( "IsMeasure", ref isMeasure );
                if( loading )
                {
                    this.isMeasure = propertyManager.Set<bool>( isMeasure, 7 );
                }
            }
            if( fullMode && !loading )
            {
                ResetIsMeasure();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 8 ) )
            {
                // NullUsage uses the same unbox-through-int pattern as SortDirection, with slot 8.
                var nullUsage = (NullUsage)(int)reader.ReadEnum( "NullUsage", typeof(NullUsage), out loading );
                if( loading )
                {
                    this.nullUsage = propertyManager.Set<NullUsage>( nullUsage, 8 );
                }
            }
            if( fullMode && !loading )
            {
                ResetNullUsage();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 9 ) )
            {
                var canFilterBy = false;
                loading = reader.Read( "CanFilterBy", ref canFilterBy );
                if( loading )
                {
                    this.canFilterBy = propertyManager.Set<bool>( canFilterBy, 9 );
                }
            }
            if( fullMode && !loading )
            {
                ResetCanFilterBy();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 10 ) )
            {
                var canGroupBy = false;
                loading = reader.Read( "CanGroupBy", ref canGroupBy );
                if( loading )
                {
                    this.canGroupBy = propertyManager.Set<bool>( canGroupBy, 10 );
                }
            }
            if( fullMode && !loading )
            {
                ResetCanGroupBy();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 11 ) )
            {
                var canSortBy = false;
                loading = reader.Read( "CanSortBy", ref canSortBy );
                if( loading )
                {
                    this.canSortBy = propertyManager.Set<bool>( canSortBy, 11 );
                }
            }
            if( fullMode && !loading )
            {
                ResetCanSortBy();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 12 ) )
            {
                var readOnly = false;
                loading = reader.Read( "ReadOnly", ref readOnly );
                if( loading )
                {
                    this.readOnly = propertyManager.Set<bool>( readOnly, 12 );
                }
            }
            if( fullMode && !loading )
            {
                ResetReadOnly();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 13 ) )
            {
                var isKey = false;
                loading = reader.Read( "IsKey", ref isKey );
                if( loading )
                {
                    this.isKey = propertyManager.Set<bool>( isKey, 13 );
                }
            }
            if( fullMode && !loading )
            {
                ResetIsKey();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 14 ) )
            {
                // The culture is read as a CultureInfo object and stored through slot 14; in full
                // mode a missing value goes through ResetCulture.
                CultureInfo culture = null;
                loading = reader.Read( "Culture", ref culture );
                if( loading )
                {
                    this.culture = propertyManager.Set<CultureInfo>( culture, 14 );
                }
            }
            if( fullMode && !loading )
            {
                ResetCulture();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 15 ) )
            {
                string id = null;
                loading = reader.Read( "ID", ref id );
                if( loading )
                {
                    this.id = propertyManager.Set<string>( id, 15 );
                }
            }
            if( fullMode && !loading )
            {
                ResetID();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 16 ) )
            {
                // The existing list and the target type List<IAggregationMethod> are passed to
                // ReadCollection, and the result replaces the field directly without Set; the
                // full-mode reset still goes through ResetAggregationMethodList.
                var aggregationMethods = (List<IAggregationMethod>)reader.ReadCollection( "AggregationMethodList", this.aggregationMethods, typeof(List<IAggregationMethod>), null, out loading );
                if( loading )
                {
                    this.aggregationMethods = aggregationMethods;
                }
            }
            if( fullMode && !loading )
            {
                ResetAggregationMethodList();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 17 ) )
            {
                // Unlike the aggregation list, the group membership collection that was read is
                // stored through propertyManager.Set on slot 17.
                var groupMembership = (GroupMembershipCollection)reader.ReadCollection( "GroupMembershipList", this.groupMembership, typeof(GroupMembershipCollection), null, out loading );
                if( loading )
                {
                    this.groupMembership = propertyManager.Set<GroupMembershipCollection>( groupMembership, 17 );
                }
            }
            if( fullMode && !loading )
            {
                ResetGroupMembershipList();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 18 ) )
            {
                // Slot 18 hands the reader to ReadProperties and has no full-mode branch, so this
                // method resets nothing for that slot.
                this.ReadProperties( reader );
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 19 ) )
            {
                string format = null;
                loading = reader.Read( "Format", ref format );
                if( loading )
                {
                    this.format = propertyManager.Set<string>( format, 19 );
                }
            }
            if( fullMode && !loading )
            {
                ResetFormat();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 20 ) )
            {
                var canPivotBy = false;
                loading = reader.Read( "CanPivotBy", ref canPivotBy );
                if( loading )
                {
                    this.canPivotBy = propertyManager.Set<bool>( canPivotBy, 20 );
                }
            }
            if( fullMode && !loading )
            {
                ResetCanPivotBy();
            }

            loading = false;
            if( propertyManager.ShouldSerialize( reader, 21 ) )
            {
                var propertyDescriptorCount = 0;
                loading = reader.Read( "PropertyDescriptorCountInternal", ref propertyDescriptorCount );
                if( loading )
                {
                    // This value is assigned through the PropertyDescriptorCountInternal property
                    // rather than a field, so any logic in that setter runs, and it is not passed
                    // through the manager.
                    PropertyDescriptorCountInternal = propertyDescriptorCount;
                }
            }
            if( fullMode && !loading )
            {
                // In full mode an absent count falls back to zero, set through the same property.
                PropertyDescriptorCountInternal = 0;
            }

            // Events are read last and without any slot check, so they are processed in both modes
            // after every property has been restored.
            this.ReadEvents( reader );
		}
		#endregion
    }
	#endregion
}
