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
using System.Globalization;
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
      private WFInt.PropertyManager propertyManager=new WFInt.PropertyManager (propertyNames,0,6,16,18,21);
      private static readonly string[] propertyNames;
      private static readonly ListChangedEventArgs resetEventArgs;
      private Type type;
      private string dataPath;
      private bool visible=true;
      private string displayName;
      private DataField parentField;
      private SortDirection sortDirection;
      private IDataFieldSortingExpression sortingExpression;
      private bool isMeasure;
      private NullUsage nullUsage;
      private object nullValue;
      private bool canFilterBy=true,canGroupBy=true,canSortBy=true,canPivotBy=true;
      private bool readOnly;
      private bool isKey;
      private CultureInfo culture;
      private string id;
      private List<IAggregationMethod> aggregationMethods;
      private GroupMembershipCollection groupMembership;
      private string format;
      private List<IFilteringConditionEditorFactory> conditionEditors;
      private PropertyDescriptor[] propertyDescriptors;
      private IDataFieldContainer container;
      private Dictionary<string,WFInt.IPersistable> dynamicProperties;

      /// <summary>
      /// The measure default of the field type holds until IsMeasure is set.
      /// </summary>
      protected DataField ()
        {
         isMeasure=DefaultIsMeasure;
        }

      /// <summary>
      /// Gets or sets the type of the values of the field.
      /// </summary>
      public virtual Type Type
        {
         get { return type; }
         set { type=value; InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets the path of the column (property) the field reads.
      /// </summary>
      public string DataPath
        {
         get { return dataPath; }
         set { dataPath=propertyManager.Set (value,1); InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets whether the field is shown.
      /// </summary>
      public bool Visible
        {
         get { return visible; }
         set { visible=propertyManager.Set (value,2); InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets the name shown for the field; the ID until set.
      /// </summary>
      public string DisplayName
        {
         get { return displayName ?? ID; }
         set { displayName=propertyManager.Set (value,3); InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets the field this field belongs to.
      /// </summary>
      public DataField ParentField
        {
         get { return parentField; }
         set { parentField=propertyManager.Set (value,4); }
        }

      /// <summary>
      /// Gets or sets the sort order of the values of the field.
      /// </summary>
      public SortDirection SortDirection
        {
         get { return sortDirection; }
         set { sortDirection=propertyManager.Set (value,5); InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets the expression the field sorts by instead of its values.
      /// </summary>
      public IDataFieldSortingExpression SortingExpression
        {
         get { return sortingExpression; }
         set { sortingExpression=value; InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets whether the field is a measure (aggregated) rather than a dimension.
      /// </summary>
      public bool IsMeasure
        {
         get { return isMeasure; }
         set { isMeasure=propertyManager.Set (value,7); InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets how null values are treated.
      /// </summary>
      public NullUsage NullUsage
        {
         get { return nullUsage; }
         set { nullUsage=propertyManager.Set (value,8); InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets the value assumed for nulls under <see cref="Data.NullUsage.AssumeValue"/>.
      /// </summary>
      public object NullValue
        {
         get { return nullValue; }
         set { nullValue=value; InvalidateData (); }
        }

      public bool CanFilterBy
        {
         get { return canFilterBy && IsFilterableType; }
         set { canFilterBy=propertyManager.Set (value,9); }
        }

      public bool CanGroupBy
        {
         get { return canGroupBy && IsGroupableType; }
         set { canGroupBy=propertyManager.Set (value,10); }
        }

      public bool CanSortBy
        {
         get { return canSortBy && IsSortableType; }
         set { canSortBy=propertyManager.Set (value,11); }
        }

      public bool CanPivotBy
        {
         get { return canPivotBy && IsPivotableType; }
         set { canPivotBy=propertyManager.Set (value,20); }
        }

      public bool ReadOnly
        {
         get { return readOnly; }
         set { readOnly=propertyManager.Set (value,12); }
        }

      public bool IsKey
        {
         get { return isKey; }
         set { isKey=propertyManager.Set (value,13); }
        }

      /// <summary>
      /// Gets or sets the culture values are formatted with; the container's (or the current) culture until set.
      /// </summary>
      public CultureInfo Culture
        {
         get { return culture ?? GetAmbientCulture (); }
         set { culture=propertyManager.Set (value,14); InvalidateData (); }
        }

      /// <summary>
      /// Gets or sets the identifier of the field in its collection; the DataPath until set.
      /// </summary>
      public string ID
        {
         get { return id ?? dataPath; }
         set { id=propertyManager.Set (value,15); }
        }

      /// <summary>
      /// Gets or sets the format string of the values; <see cref="DefaultFormat"/> until set.
      /// </summary>
      public string Format
        {
         get { return format ?? DefaultFormat; }
         set { format=propertyManager.Set (value,19); InvalidateData (); }
        }

      /// <summary>
      /// Gets the format used while <see cref="Format"/> is not set.
      /// </summary>
      public virtual string DefaultFormat
        {
         get { return string.Empty; }
        }

      /// <summary>
      /// Gets or sets the aggregation method applied to the field in a group.
      /// </summary>
      public abstract IAggregationMethod AggregationMethod { get; set; }

      /// <summary>
      /// Gets or sets how the values of the field are put into groups.
      /// </summary>
      public abstract IGroupMembership GroupMembership { get; set; }

      protected abstract IAggregationMethod[] DefaultAggregationMethodList { get; }

      protected abstract IGroupMembership[] DefaultGroupMembershipList { get; }

      protected virtual bool DefaultIsMeasure
        {
         get { return false; }
        }

      protected virtual bool IsSortableType { get { return true; } }

      protected virtual bool IsGroupableType { get { return true; } }

      protected virtual bool IsPivotableType { get { return true; } }

      protected virtual bool IsFilterableType { get { return true; } }

      /// <summary>
      /// Gets the condition editors offered for filtering by the field.
      /// </summary>
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
      public IList<IFilteringConditionEditorFactory> ConditionEditorList
        {
         get { return conditionEditors ?? (conditionEditors=new List<IFilteringConditionEditorFactory> (GetDefaultConditionEditorList ())); }
        }

      protected virtual IFilteringConditionEditorFactory[] GetDefaultConditionEditorList ()
        {
         return new IFilteringConditionEditorFactory[0];
        }

      /// <summary>
      /// Gets or sets a delegate that computes the value of the field from an item instead of a column.
      /// </summary>
      [Browsable(false)]
      public DataFieldDelegate GetValueDelegate { get; set; }

      /// <summary>
      /// Gets or sets the descriptors the values are read through; the first one reads the value.
      /// </summary>
      protected internal virtual PropertyDescriptor[] PropertyDescriptors
        {
         get { return propertyDescriptors; }
         set
           {
            propertyDescriptors=value;
            PropertyDescriptorCountInternal=value==null ? 0 : value.Length;
           }
        }

      internal int PropertyDescriptorCountInternal { get; set; }

      protected virtual NumericConverter DoubleConverterInternal
        {
         get { return NumericConverter.FromType (Type); }
        }

      /// <summary>
      /// Gets the container whose DataFields hold the field.
      /// </summary>
      [Browsable(false)]
      public IDataFieldContainer Container
        {
         get { return container; }
         internal set { container=value; }
        }
      #endregion

      #region Values
      /// <summary>
      /// Reads the value of the field from an item (a row of the data source or a group).
      /// </summary>
      public virtual object GetValue (object item)
        {
         PropertyDescriptor descriptor=((IDataFieldEx)this).ItemDescriptor;
         return descriptor==null ? null : descriptor.GetValue (item);
        }

      /// <summary>
      /// Formats a value with <see cref="Format"/> and <see cref="Culture"/>; a null gives the
      /// <see cref="NullValue"/> under <see cref="Data.NullUsage.AssumeValue"/> and an empty string otherwise.
      /// </summary>
      public virtual string FormatValue (object value)
        {
         if (value==null || value==DBNull.Value)
           {
            if (NullUsage!=NullUsage.AssumeValue || NullValue==null)
               return string.Empty;
            value=NullValue;
           }
         string fmt=Format;
         return string.Format (Culture,string.IsNullOrEmpty (fmt) ? "{0}" : "{0:"+fmt+"}",value);
        }

      /// <summary>
      /// Compares two values of the field: nulls first, then by the values under the field's culture.
      /// </summary>
      int IComparer.Compare (object x, object y)
        {
         if (x==DBNull.Value)
            x=null;
         if (y==DBNull.Value)
            y=null;
         if (NullUsage==NullUsage.AssumeValue)
           {
            x=x ?? NullValue;
            y=y ?? NullValue;
           }
         if (x==null)
            return y==null ? 0 : -1;
         if (y==null)
            return 1;
         return new Comparer (Culture).Compare (x,y);
        }

      protected internal abstract object AggregateGroup (IDataGroup group);

      protected internal abstract ILeafOperand CreateLeafOperand ();

      protected internal abstract ILeafOperand CreateLeafOperand (object value);

      protected internal virtual WFInt.FormatStringExpander.IRenderableItem CreateRenderableItem ()
        {
         return new DataFieldRenderableItem (this);
        }

      /// <summary>
      /// Tells the container that the data shown for the field must be read again.
      /// </summary>
      protected void InvalidateData ()
        {
         if (Container!=null)
            Container.InvalidateData (resetEventArgs);
        }

      /// <summary>
      /// Strips <see cref="Nullable{T}"/> from a type: int? gives int, any other type is returned as it is.
      /// </summary>
      protected internal static Type RemoveNullableDecorator (Type type)
        {
         return Nullable.GetUnderlyingType (type) ?? type;
        }
      #endregion

      #region Nested types
      /// <summary>
      /// Converts a raw value to the type a grouping or aggregation works with; null stands for a missing value.
      /// </summary>
      public delegate T ConversionFunction<T> (object value);

      /// <summary>
      /// Computes the value of a field from an item.
      /// </summary>
      public delegate object DataFieldDelegate (object item);

      /// <summary>
      /// A way of aggregating the values of a group, referenced by its key.
      /// </summary>
      public interface IAggregationMethod
        {
         string DisplayName { get; }
         string Key { get; }
        }

      /// <summary>
      /// Aggregates the values of a group one at a time: <paramref name="last"/> is true on the final item.
      /// </summary>
      public interface IAggregationMethod<T> : IAggregationMethod
        {
         T Aggregate (T current, T lastResult, int index, bool last);
        }

      /// <summary>
      /// The value of the first item of a group.
      /// </summary>
      public class FirstAggregationMethod<T> : IAggregationMethod<T>
        {
         public T Aggregate (T current, T lastResult, int index, bool last)
           {
            return index==0 ? current : lastResult;
           }

         public string DisplayName { get { return Resources.FirstAggregationMethodName; } }

         public string Key { get { return "First"; } }
        }

      /// <summary>
      /// The value of the last item of a group.
      /// </summary>
      public class LastAggregationMethod<T> : IAggregationMethod<T>
        {
         public T Aggregate (T current, T lastResult, int index, bool last)
           {
            return current;
           }

         public string DisplayName { get { return Resources.LastAggregationMethodName; } }

         public string Key { get { return "Last"; } }
        }
      #endregion

      #region IDataFieldEx and IStringAmbient
      WFInt.IPersistable IDataFieldEx.GetDynamicProperty (string propertyName)
        {
         WFInt.IPersistable value=null;
         if (dynamicProperties!=null)
            dynamicProperties.TryGetValue (propertyName,out value);
         return value;
        }

      void IDataFieldEx.SetDynamicProperty (string propertyName, WFInt.IPersistable propertyValue)
        {
         if (dynamicProperties==null)
            dynamicProperties=new Dictionary<string,WFInt.IPersistable> ();
         dynamicProperties[propertyName]=propertyValue;
        }

      PropertyDescriptor[] IDataFieldEx.PropertyDescriptors
        {
         get { return PropertyDescriptors; }
         set { PropertyDescriptors=value; }
        }

      PropertyDescriptor IDataFieldEx.ItemDescriptor
        {
         get
           {
            PropertyDescriptor[] descriptors=PropertyDescriptors;
            return descriptors==null || descriptors.Length==0 ? null : descriptors[0];
           }
        }

      WFInt.FormatStringExpander.IRenderableItem IDataFieldEx.CreateRenderableItem () => CreateRenderableItem ();

      ILeafOperand IDataFieldEx.CreateLeafOperand (object value) => CreateLeafOperand (value);

      ILeafOperand IDataFieldEx.CreateLeafOperand () => CreateLeafOperand ();

      DataField IDataFieldEx.Clone ()
        {
         DataField clone=(DataField)MemberwiseClone ();
         clone.dynamicProperties=null;
         clone.container=null;
         clone.ReadStart=null;
         clone.RowRead=null;
         return clone;
        }

      ConditionEditorContainer IDataFieldEx.GetFilterEditor ()
        {
         ConditionEditorContainer editor=new ConditionEditorContainer ();
         editor.DataField=this;
         return editor;
        }

      ConditionEditorContainer IDataFieldEx.GetFilterEditor (TreeFieldFilteringConditionContainer condition)
        {
         // The condition brings its field into the editor, which selects the editor accepting it.
         ConditionEditorContainer editor=new ConditionEditorContainer ();
         editor.Condition=condition;
         return editor;
        }

      int IDataFieldEx.PropertyDescriptorCount => PropertyDescriptorCountInternal;

      NumericConverter IDataFieldEx.DoubleConverter => DoubleConverterInternal;

      public event EventHandler ReadStart;

      public event EventHandler RowRead;

      void IDataFieldEx.OnReadStart ()
        {
         ReadStart?.Invoke (this,EventArgs.Empty);
        }

      void IDataFieldEx.OnRowRead (object dataRow)
        {
         RowRead?.Invoke (dataRow,EventArgs.Empty);
        }

      bool IDataFieldEx.HasEvents => ReadStart!=null || RowRead!=null;

      string WFInt.IStringAmbient.GetStringFromTable (string key)
        {
         WFInt.IStringAmbient ambient=Container as WFInt.IStringAmbient;
         return ambient==null ? key : ambient.GetStringFromTable (key);
        }
      #endregion

      #region Collection support methods
      void WFInt.IPropertyManagerContainer.ResolveNestedProperties (System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty) =>
                                        ResolveNestedProperties (savedPropertyManagers,level,index,reverseOperations,out isAnyPropertySet,out isAnyPropertyDirty);

      void WFInt.IPropertyManagerContainer.RestorePropertyManagers (System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations) =>
                                        RestorePropertyManagers (savedPropertyManagers,level,index,reverseOperations);

      void WFInt.IPropertyManagerContainer.ResetDirty () => ResetDirty ();

      void WFInt.IPropertyManagerContainer.MakeSetDirty () => MakeSetDirty ();

      void WFInt.IPersistable.Save (WFInt.IPersistWriter writer)=>Save (writer);

      void WFInt.IPersistable.Load (WFInt.IPersistReader reader)=>Load (reader);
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

      /// <summary>
      /// Writes the dynamic properties (slot 18), read back by <see cref="ReadProperties"/>.
      /// </summary>
      [CLSCompliant(false)]
      protected virtual void SaveAdditionalProperties (WFInt.IPersistWriter writer)
        {
         string[] names=new string[dynamicProperties==null ? 0 : dynamicProperties.Count];
         WFInt.IPersistable[] values=new WFInt.IPersistable[names.Length];
         if (dynamicProperties!=null)
           {
            dynamicProperties.Keys.CopyTo (names,0);
            dynamicProperties.Values.CopyTo (values,0);
           }
         writer.WriteArray ("DynamicPropertyNames",names,typeof(string[]),typeof(string));
         writer.WriteArray ("DynamicProperties",values,typeof(WFInt.IPersistable[]),typeof(WFInt.IPersistable));
        }

      [CLSCompliant(false)]
      protected virtual void ReadProperties (WFInt.IPersistReader reader)
        {
         bool read;
         string[] names=(string[])reader.ReadArray ("DynamicPropertyNames",null,typeof(string[]),typeof(string),out read);
         WFInt.IPersistable[] values=(WFInt.IPersistable[])reader.ReadArray ("DynamicProperties",null,typeof(WFInt.IPersistable[]),typeof(WFInt.IPersistable),out read);
         if (names==null || values==null)
            return;
         dynamicProperties=null;
         for (int i=0; i<names.Length; i++)
            ((IDataFieldEx)this).SetDynamicProperty (names[i],(WFInt.IPersistable)values[i]);
        }

      /// <summary>
      /// Writes the collections of a derived field after the properties; the base has none.
      /// </summary>
      [CLSCompliant(false)]
      protected virtual void SaveCollections (WFInt.IPersistWriter writer)
        {
        }

      /// <summary>
      /// Reads what a derived field writes in <see cref="SaveCollections"/>; the base has nothing to read.
      /// </summary>
      [CLSCompliant(false)]
      protected virtual void ReadEvents (WFInt.IPersistReader reader)
        {
        }
      #endregion
     }
   #endregion
  }
