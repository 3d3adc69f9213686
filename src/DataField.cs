using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
#if !SYSAVO_WINFORMSRT && !SYSAVO_WEBMODULE
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
#endif
using System.Data.Common;
using System.Xml.Serialization;
#if !SYSAVO_WINFORMSRT
using System.Transactions;
#endif

using WFInt=SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
  {
   #region AbstractDataField class
   public abstract partial class DataField
   #region Interfaces
     :WFInt.IPersistable,WFInt.IStringIndexed,System.Collections.IComparer
     ,WFInt.IStringAmbient
     ,IDataFieldEx
     ,WFInt.IPropertyManagerContainer
   #endregion
     {
      #region Public properties
      #endregion

      #region Collection support methods
      void WFInt.IPropertyManagerContainer.ResolveNestedProperties (System.IO.BinaryWriter A_0, int A_1, int A_2, bool A_3, out bool A_4, out bool A_5) =>
                                        ResolveNestedProperties (A_0,A_1,A_2,A_3,out A_4,out A_5);

      void WFInt.IPropertyManagerContainer.RestorePropertyManagers (System.IO.BinaryReader A_0, int A_1, int A_2, bool A_3) =>
                                        RestorePropertyManagers (A_0,A_1,A_2,A_3);

      void WFInt.IPropertyManagerContainer.ResetDirty () => ResetDirty ();

      void WFInt.IPropertyManagerContainer.MakeSetDirty () => MakeSetDirty ();

      void WFInt.IPersistable.Save (WFInt.IPersistWriter A_0)=>Save (A_0);

      void WFInt.IPersistable.Load (WFInt.IPersistReader A_0)=>Load (A_0);
      #endregion

      #region Backing store support
      internal void SetDataPathProperty () => propertyManager.Set<string> (dataPath,1);

      private WFInt.PropertyManager.ContainerCollection CreateContainerCollection ()
        {
         WFInt.PropertyManager.ContainerCollection containers=new WFInt.PropertyManager.ContainerCollection (2);
         containers.Add ((WFInt.IPropertyManagerContainer)parentField,4);
         containers.Add ((WFInt.IPropertyManagerContainer)groupMembership,17);
         return containers;
        }

      [CLSCompliant(false)]
      protected virtual void ResolveNestedProperties (System.IO.BinaryWriter savedPropertyManagers, int level, int index,
                       bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
        {
         propertyManager.SaveState (savedPropertyManagers,level,index);
         isAnyPropertyDirty=isAnyPropertySet=false;

         CreateContainerCollection ().ResolveNestedProperties (ref propertyManager,savedPropertyManagers,level+1,0,reverseOperations,
                                     ref isAnyPropertySet,ref isAnyPropertyDirty);
        }

      [CLSCompliant(false)]
      protected virtual void RestorePropertyManagers (System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
        {
         propertyManager.RestoreFromState (savedPropertyManagers,level,index);
         CreateContainerCollection ().RestorePropertyManagers (ref propertyManager,savedPropertyManagers,level+1,0,reverseOperations);
        }

      protected virtual void ResetDirty () => CreateContainerCollection ().ResetDirty (ref propertyManager);

      protected virtual void MakeSetDirty () => CreateContainerCollection ().MakeSetDirty (ref propertyManager);
               #endregion

      #region IPersist interface
      [CLSCompliant(false)]
      protected virtual void Save (WFInt.IPersistWriter writer)
        {
         propertyManager.Save (writer);

         writer.Write ("Type",type);
         if (propertyManager.ShouldSerialize (writer,1))
            writer.Write ("DataPath",dataPath);
         if (propertyManager.ShouldSerialize (writer,2))
            writer.Write ("Visible",visible);
         if (propertyManager.ShouldSerialize (writer,3))
            writer.Write ("DisplayName",displayName);
         if (propertyManager.ShouldSerialize (writer,4))
            writer.WriteObject ("ParentField",parentField,null);
         if (propertyManager.ShouldSerialize (writer,5))
            writer.WriteEnum ("SortDirection",(ulong)sortDirection,typeof(SortDirection));
         writer.WriteObject ("SortingExpression",sortingExpression,null);
         if (propertyManager.ShouldSerialize (writer,7))
            writer.Write ("IsMeasure",isMeasure);
         if (propertyManager.ShouldSerialize (writer,8))
            writer.WriteEnum ("NullUsage",(ulong)nullUsage,typeof(NullUsage));
         if (propertyManager.ShouldSerialize (writer,9))
            writer.Write ("CanFilterBy",canFilterBy);
         if (propertyManager.ShouldSerialize (writer,10))
            writer.Write ("CanGroupBy",canGroupBy);
         if (propertyManager.ShouldSerialize (writer,11))
            writer.Write ("CanSortBy",canSortBy);
         if (propertyManager.ShouldSerialize (writer,12))
            writer.Write ("ReadOnly",readOnly);
         if (propertyManager.ShouldSerialize (writer,13))
            writer.Write ("IsKey",isKey);
         if (propertyManager.ShouldSerialize (writer,14))
            writer.Write ("Culture",culture);
         if (propertyManager.ShouldSerialize (writer,15))
            writer.Write ("ID",id);
         writer.WriteCollection ("AggregationMethodList",aggregationMethods,typeof(List<IAggregationMethod>),null);
         if (propertyManager.ShouldSerialize (writer,17))
            writer.WriteCollection ("GroupMembershipList",groupMembership,typeof(GroupMembershipCollection),null);
         SaveAdditionalProperties (writer);
         if (propertyManager.ShouldSerialize (writer,19))
            writer.Write ("Format",format);
         if (propertyManager.ShouldSerialize (writer,20))
            writer.Write ("CanPivotBy",canPivotBy);
         writer.Write ("PropertyDescriptorCountInternal",PropertyDescriptorCountInternal);
         SaveCollections (writer);
        }
      #endregion
     }
   #endregion
  }
