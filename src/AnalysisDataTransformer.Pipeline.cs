/*
 * Turns a cached group snapshot and a source enumeration into the item lists and property
 * descriptors the transformer exposes. CollectGroupItems gives every distinct combination of pivot
 * titles a stable index in dictionaries the caller shares across calls, and
 * ApplyPropertyDescriptors then gives each ordinary field one descriptor per combination.
 * ProcessDataPipeline filters, sorts and then pages the source items, and keeps the result in
 * cachedItems. Filtering and paging are first offered to an IQueryableDataProvider and done in
 * memory only when it declines. Once dataSource or cachedItems is set, it is returned as is.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
    public sealed partial class AnalysisDataTransformer : IDataAnalysisTransformer, IPersistable
    {
        List<IDataGroupItem> CollectGroupItems(int offset, IDataGroup parentGroup, List<int> mapping, Dictionary<GroupKey<object>, int> values, List<GroupKey<object>> valuesIndex)
        {
            List<IDataGroupItem> items = new List<IDataGroupItem>();

            // Each child of these groups is climbed pivotingFields.Count levels, so the enumerated
            // groups must sit one level above the pivot groups.
            IIndexableEnumerable parentGroups = cachedSnapshot.DeepLeaves(offset + pivotingFields.Count - 1);
            int nextIndex = 0;

            foreach (IDataGroupItem item in parentGroups)
            {
                IDataGroup group = (IDataGroup)item;
                foreach (IDataGroupItem pivotGroup in group)
                {
                    // The key holds one title per pivot field, filled from the innermost group
                    // outward; with two pivot fields, the pivot group's title goes to slot 0 and
                    // its parent's title to slot 1.
                    GroupKey<object> cachedValues = new GroupKey<object>(new object[pivotingFields.Count]);
                    IDataGroup tempGrp = (IDataGroup)pivotGroup;
                    int valueIndex = 0;

                    while (valueIndex < pivotingFields.Count)
                    {
                        cachedValues.GetItems()[valueIndex] = tempGrp.Title;
                        tempGrp = ((IDataGroupItem)tempGrp).Parent;
                        valueIndex++;
                    }

                    // After the climb, tempGrp is the ancestor pivotingFields.Count levels up, and
                    // pivot groups under any other ancestor are skipped.
                    if (tempGrp != parentGroup)
                        continue;

                    int vindex;
                    // values and valuesIndex outlive this call, so a known key keeps its index,
                    // while a new key takes values.Count and is appended so that valuesIndex[k] is
                    // the key with index k.
                    if (!values.TryGetValue(cachedValues, out vindex))
                    {
                        vindex = values.Count;
                        valuesIndex.Add(cachedValues);
                        values.Add(cachedValues, vindex);
                    }

                    // Padding with -1 marks keys that have no group under parentGroup; for
                    // example, key index 3 with a mapping of two entries adds -1 at 2 and 3 before
                    // 3 is set.
                    while (mapping.Count <= vindex)
                        mapping.Add(-1);

                    // mapping translates a key index into this group's position in the returned
                    // items.
                    mapping[vindex] = nextIndex;
                    items.Add(pivotGroup);
                    nextIndex++;
                }
            }
            return items;
        }

        void ApplyPropertyDescriptors(List<GroupKey<object>> data)
        {
            PropertyDescriptor[] arr;
            // Each wrapper is built from element 0 of the field's current array, which is then
            // replaced by a one-element array.
            if (HasGrouping)
            {
                foreach (DataField field in groupingFields)
                {
                    field.PropertyDescriptors = new PropertyDescriptor[] { new GroupedPropertyDescriptor(field.PropertyDescriptors[0]) };
                }
                foreach (DataField field in pivotingFields)
                {
                    field.PropertyDescriptors = new PropertyDescriptor[] { new GroupedPropertyDescriptor(field.PropertyDescriptors[0]) };
                }
            }
            else
            {

                foreach (DataField field in pivotingFields)
                {
                    field.PropertyDescriptors = new PropertyDescriptor[] { new GroupedPropertyDescriptor(field.PropertyDescriptors[0]) };
                }
            }


            foreach (DataField inField in allFields)
            {
                if (HasGrouping)
                {
                    if (pivotingFields.Find(inField.ID) != null || groupingFields.Find(inField.ID) != null)
                        continue;
                }
                else if (pivotingFields.Find(inField.ID) != null)
                {
                    continue;
                }
                // Every other field gets one descriptor per key, labelled with the key's ToString
                // and its index, so three keys give descriptors 0, 1 and 2 and no keys give an
                // empty array.
                arr = new PropertyDescriptor[data.Count];
                for (int i = 0; i < data.Count; i++)
                {
                    arr[i] = new GroupedPropertyDescriptor(inField.PropertyDescriptors[0], data[i].ToString(), i);
                }
                inField.PropertyDescriptors = arr;
            }
        }

        IEnumerable BuildDataView()
        {
            if (dataSource != null)
                return dataSource;

            // On the first call, the snapshot's records are taken and, if a sort is pending,
            // ordered before being stored.
            dataSource = cachedSnapshot.GetRecords();
            if (sortPending)
                dataSource = OrderItems(dataSource, false);
            return dataSource;
        }

        /// <summary>
        /// Returns a range of data items after processing them with the transformer.
        /// </summary>
        IEnumerable GetGroupedDataRange(int offset, int count)
        {
            if (cachedSnapshot == null)
                throw new NullReferenceException("Group tree was not formed before calling GetGroupedDataRange.");

            IIndexableEnumerable tempList = cachedSnapshot.GetRecords();
            if (sortPending)
                tempList = (IIndexableEnumerable)OrderItems(tempList, false);
            // The end is clamped to the record count, e.g. offset 90, count 20 over 100 records
            // returns 10 items; an offset past the end returns none.
            int to = Math.Min(offset+count, tempList.Count);
            List<object> result = new List<object>(Math.Max(to - offset, 0));
            for (int i = offset; i < to; i++)
                result.Add(tempList[i]);
            return IndexableEnumerable<object>.FromList(result);
        }

        /// <summary>
        /// While cachedItems is set, sourceItems is ignored, so the first call fixes the result.
        /// </summary>
        IEnumerable ProcessDataPipeline(IEnumerable sourceItems)
        {
            if (cachedItems != null)
                return cachedItems;

            // Filtering, then sorting, then paging means a page is counted over the filtered,
            // sorted items.
            if (HasItemFiltering)
                sourceItems = ApplyItemLevelFilter(sourceItems);
            if (HasSorting)
                sourceItems = OrderItems(sourceItems, true);
            if (HasPaging)
                sourceItems = ApplyPaging(sourceItems);
            cachedItems = sourceItems;
            return sourceItems;
        }

        IEnumerable ApplyPaging(IEnumerable items)
        {
            var qip = items as IQueryableDataProvider;
            // If the provider accepts the paging, the provider itself is returned in place of a
            // list.
            if (qip != null)
                if (qip.ApplyPaging(pagingStartIndex, pageSize))
                    return qip;
            // Only items whose position falls in [pagingStartIndex, to) are kept; with start 20
            // and size 10, items 20 to 29 are kept and the loop stops at item 30.
            int to = pagingStartIndex + pageSize;
            List<object> res = new List<object>(pageSize);
            int i=0;
            foreach (var item in items)
            {
                if (i >= pagingStartIndex && i < to)
                    res.Add(item);
                if (i >= to)
                    break;
                i++;
            }
            return IndexableEnumerable<object>.FromList(res);
        }

        IEnumerable ApplyGroupingFilter(IIndexableEnumerable<DataField> attributes, IEnumerable sourceItems)
        {
            if (HasItemFiltering)
                sourceItems = ApplyItemLevelFilter(sourceItems);
            // Null or empty attributes skip sorting, leaving only the item filter.
            if (attributes != null && attributes.Count > 0)
                sourceItems = SortItems(attributes, sourceItems);
            return sourceItems;
        }

        IEnumerable ApplyItemLevelFilter(IEnumerable sourceItems)
        {
            IEnumerable result = null;
            bool filterInMemory = true;
            IQueryableDataProvider queryable = sourceItems as IQueryableDataProvider;
            if (queryable != null)
            {
                // The provider returns true when it took the filter; otherwise the same
                // sourceItems are filtered in memory.
                filterInMemory = !queryable.ApplyItemLevelFiltering(ItemsFilter, allFields);
                result = queryable;
            }

            if (filterInMemory)
            {
                result = FilterItems(sourceItems, ItemsFilter);
            }

            return result;
        }

        IIndexableEnumerable FilterItems(IEnumerable sourceItems, IFilteringCondition condition)
        {
            IList<object> list = new List<object>();
            foreach (object item in sourceItems)
            {
                // Items are kept in source order when the condition, evaluated against all fields,
                // returns true.
                if (!condition.Evaluate(item, allFields))
                    continue;
                list.Add(item);
            }
            return (IIndexableEnumerable)IndexableEnumerable<object>.FromList(list);
        }
    }
}
