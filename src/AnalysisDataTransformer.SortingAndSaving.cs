/*
 * Sorts or orders record sequences for the transformer and persists its settings. SortItems and
 * OrderItems either return a queryable provider as it is or copy the items into a list sorted in
 * memory by a RecordComparer. The property-manager region maps seven nested containers to fixed
 * indexes through GetContainers. The explicit interface members forward to private helpers that
 * save, restore, reset or mark dirty this object's state and then those containers at the next
 * depth. Save writes each property only when its index passes ShouldSerialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using SysaVo.WinForms;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

namespace SysaVo.WinForms.Data
{
  /// <summary>
  /// Implements the functionality of the <see cref="IDataAnalysisTransformer"/> interface.
  /// </summary>
  /// <seealso cref="IDataAnalysisTransformer"/>
  /// <seealso cref="IDataTransformer"/>
  public sealed partial class AnalysisDataTransformer : IDataAnalysisTransformer, IDataTransformer, IPersistable, IPropertyManagerContainer
  {
    private IEnumerable SortItems(IEnumerable<DataField> fields, IEnumerable items)
    {
      IEnumerable result = null;
      IQueryableDataProvider dataProvider = items as IQueryableDataProvider;
      // The provider is returned unsorted only after grouping; any other input, including a
      // provider when no grouping was applied, is sorted in memory.
      if (dataProvider != null && groupingApplied)
      {
        result = dataProvider;
      }
      else {
        // The comparer uses the fields passed in, not sortingFields.
        result = ToSortedList(items, new RecordComparer(fields, allFields, sortingExpression, true));
      }
      return result;
    }

    private IEnumerable OrderItems(IEnumerable items, bool useProvider)
    {
      IEnumerable result = null;
      bool sortInMemory = true;
      IQueryableDataProvider dataProvider = items as IQueryableDataProvider;
      if (dataProvider != null)
      {
        if (useProvider)
        {
          // ApplySorting returning true means the provider sorted itself, so no in-memory copy is
          // made. When useProvider is false, the provider assigned below is replaced by a sorted
          // list.
          sortInMemory = !dataProvider.ApplySorting(sortingFields, sortingExpression, allFields);
        }
        result = dataProvider;
      }
      if (sortInMemory)
      {
        result = ToSortedList(items, new RecordComparer(sortingFields, allFields, sortingExpression, false));
      }
      return result;
    }

    /// <summary>
    /// Every item is enumerated once into a new list. List&lt;T&gt;.Sort is unstable, so records
    /// the comparer ranks as equal may change their relative order.
    /// </summary>
    private IIndexableEnumerable ToSortedList(IEnumerable items, IComparer<object> comparer)
    {
      List<object> list = new List<object>();
      foreach (object item in items)
      {
        list.Add(item);
      }
      list.Sort(comparer);
      return (IIndexableEnumerable)(IndexableEnumerable<object>.FromList(list));
    }

    #region Property Manager Implementation

    private PropertyManager.ContainerCollection GetContainers()
    {
      // The indexes 0 to 6 must match the ShouldSerialize indexes that SaveProperties uses for the
      // same objects. The 'as' casts yield null for an object that is not a container.
      PropertyManager.ContainerCollection containers = new PropertyManager.ContainerCollection(7);
      containers.Add(pivotingFields, 0);
      containers.Add(groupingFields, 1);
      containers.Add(sortingFields, 2);
      containers.Add(sortingExpression as IPropertyManagerContainer, 3);
      containers.Add(itemsFilter as IPropertyManagerContainer, 4);
      containers.Add(groupFilter as IPropertyManagerContainer, 5);
      containers.Add(thresholdCondition as IPropertyManagerContainer, 6);
      return containers;
    }

    private void SaveNestedState(BinaryWriter writer, int depth, int index, bool option, out bool firstFlag, out bool secondFlag)
    {
      propertyManager.SaveState(writer, depth, index);
      // Out parameters must be assigned before they can be passed by ref in the next call.
      secondFlag = firstFlag = false;
      // Nested containers are written after this object's own state, one level deeper, starting at
      // index 0.
      GetContainers().ResolveNestedProperties(ref propertyManager, writer, depth + 1, 0, option, ref firstFlag, ref secondFlag);
    }
    void IPropertyManagerContainer.ResolveNestedProperties(BinaryWriter writer, int depth, int index, bool option, out bool firstFlag, out bool secondFlag)
    {
      this.SaveNestedState(writer, depth, index, option, out firstFlag, out secondFlag);
    }

    private void RestoreNestedState(BinaryReader reader, int depth, int index, bool option)
    {
      // The restore order mirrors SaveNestedState: own state first, then the nested containers at
      // depth + 1. The reader then consumes data in the order it was written.
      propertyManager.RestoreFromState(reader, depth, index);
      GetContainers().RestorePropertyManagers(ref propertyManager, reader, depth + 1, 0, option);
    }
    void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int depth, int index, bool option)
    {
      this.RestoreNestedState(reader, depth, index, option);
    }

    private void ResetDirtyState()
    {
      GetContainers().ResetDirty(ref propertyManager);
    }
    void IPropertyManagerContainer.ResetDirty()
    {
      this.ResetDirtyState();
    }

    private void MarkDirty()
    {
      GetContainers().MakeSetDirty(ref propertyManager);
    }
    void IPropertyManagerContainer.MakeSetDirty()
    {
      this.MarkDirty();
    }

    #region IO Methods

    void IPersistable.Save(IPersistWriter writer)
    {
      this.SaveProperties(writer);
    }
    private void SaveProperties(IPersistWriter writer)
    {
      // The manager's own data is written first. Indexes 0 to 6 guard the container-backed
      // properties, and 7 to 9 guard the scalar title and paging values.
      propertyManager.Save(writer);
      if (propertyManager.ShouldSerialize(writer, 0))
      {
        writer.WriteCollection("Pivoting", pivotingFields, typeof(DataFieldCollection));
      }
      if (propertyManager.ShouldSerialize(writer, 1))
      {
        writer.WriteCollection("Grouping", groupingFields, typeof(DataFieldCollection));
      }
      if (propertyManager.ShouldSerialize(writer, 2))
      {
        writer.WriteCollection("Sorting", sortingFields, typeof(DataFieldCollection));
      }
      if (propertyManager.ShouldSerialize(writer, 3))
      {
        writer.WriteObject("SortingExpression", sortingExpression);
      }
      if (propertyManager.ShouldSerialize(writer, 4))
      {
        writer.WriteObject("ItemsFilter", itemsFilter);
      }
      if (propertyManager.ShouldSerialize(writer, 5))
      {
        writer.WriteObject("GroupsFilter", groupFilter);
      }
      if (propertyManager.ShouldSerialize(writer, 6))
      {
        writer.WriteObject("ThresholdGroupFilter", thresholdCondition);
      }
      if (propertyManager.ShouldSerialize(writer, 7))
      {
        writer.Write("ThresholdGroupTitle", thresholdGroupTitle);
      }
      if (propertyManager.ShouldSerialize(writer, 8))
      {
        writer.Write("PagingPageSize", pageSize);
      }
      if (propertyManager.ShouldSerialize(writer, 9))
      {
        writer.Write("PagingStartIndex", pagingStartIndex);
      }
      // EnableUI is written on every save, regardless of any ShouldSerialize check.
      writer.Write("EnableUI", EnableUI);
    }

    void IPersistable.Load(IPersistReader reader)
    {
      this.ReadProperties(reader);
    }
    #endregion // IO Methods


    #endregion // Property Manager Implementation
  }
}
