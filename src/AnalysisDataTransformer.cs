/*
 * Turns a data source into a grouped, pivoted, sorted, filtered or paged view for a bound
 * consumer. TransformDataFields runs first: it clears the cached snapshot, restarts the pending
 * sort and group-filter flags, wraps field descriptors with their column index, and can hand item
 * filtering and grouping to an IQueryableDataProvider. TransformItems and TransformItemRange then
 * build the result, choosing between a grouped view, a grouped page slice and the flat pipeline.
 * groupingApplied, recorded during the field pass, tells both item methods whether the provider
 * has already grouped the data. The paging fields are shared by both item methods, and
 * TransformItemRange overwrites them on each call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
    /// <summary>
    ///   <para>Provides an <see cref="IDataTransformer" /> that performs grouping, sorting, pivoting, aggregation, as well as data calculation/filtration on data sources.</para>
    /// </summary>
    [TypeConverter(typeof(InstanceDescriptorConverter))]
    public sealed partial class AnalysisDataTransformer : IDataAnalysisTransformer, IDataTransformer, IPersistable, IPropertyManagerContainer
    {
        /// <summary>
        /// The field collection last given to TransformDataFields, passed to the provider as the
        /// full field set for filtering and grouping.
        /// </summary>
        private DataFieldCollection allFields;
        private DataFieldCollection pivotingFields;
        private DataFieldCollection groupingFields;
        private DataFieldCollection sortingFields;
        private ISortingExpression sortingExpression;
        private IFilteringCondition itemsFilter;
        private IFilteringCondition groupFilter;
        private IFilteringCondition thresholdCondition;
        private string thresholdGroupTitle;
        private IEnumerable cachedItems;
        private GroupTree cachedSnapshot;
        private GroupNode thresholdGroup;
        private IEnumerable dataSource;
        private bool sortPending;
        private bool groupFilterPending;
        /// <summary>
        /// True only when the provider accepted the item filter (or none was set) and then accepted
        /// the grouping; the item methods then build the whole view instead of slicing a page.
        /// </summary>
        private bool groupingApplied;
        private int pagingStartIndex;
        private int pageSize;
        /// <summary>
        /// Backing delegate for DataChanged, changed only through the compare-and-swap loops in the
        /// accessors.
        /// </summary>
        private ListChangedEventHandler dataChanged;
        private static readonly string[] persistedPropertyNames;
        private bool enableUI;
        private PropertyManager propertyManager = new PropertyManager(persistedPropertyNames, new int[] { 10 });

        /// <summary>
        ///   <para>Initializes a new instance of the <see cref="AnalysisDataTransformer" /> class.</para>
        /// </summary>
        public AnalysisDataTransformer()
      : base()
        {
            // Paging starts off through the resets, so a new transformer does not count it as set.
            ResetPagingStartIndex();
            ResetPagingPageSize();
            EnableUI = true;
        }

        /// <summary>
        /// Must run before the item transforms, because it decides groupingApplied and rebuilds the
        /// descriptors they read.
        /// </summary>
        void IDataTransformer.TransformDataFields(DataFieldCollection owner, IEnumerable data)
        {
            allFields = owner;
            cachedSnapshot = null;
            cachedItems = null;
            groupFilterPending = HasGroupFiltering;
            sortPending = HasSorting;
            groupingApplied = false;
            var provider = data as IQueryableDataProvider;
            // The provider is reset before any push-down, and again after it, so each attempt
            // starts from its unmodified state.
            if (provider != null)
                provider.Reset();
            if (HasGrouping || HasPivoting)
            {
                // Each field keeps only its first descriptor, wrapped with the field's position;
                // for example, a field at index 2 with descriptor d becomes a one-element array
                // holding an IndexedPropertyDescriptor of d and 2.
                for (var k = 0; k < owner.Count; k++)
                {
                    var f = owner[k];
                    if (f.PropertyDescriptors != null)
                    {
                        owner[k].PropertyDescriptors = new PropertyDescriptor[] { new IndexedPropertyDescriptor(owner[k].PropertyDescriptors[0], k) };
                    }
                }
                if (provider != null)
                {
                    // Starts true so that grouping is still attempted when no items filter is set;
                    // if the provider declines the filter, the && skips the grouping call and
                    // groupingApplied stays false.
                    var itemsFiltered = true;
                    if (ItemsFilter != null)
                        itemsFiltered = provider.ApplyItemLevelFiltering(ItemsFilter, allFields);
                    groupingApplied = itemsFiltered && provider.ApplyGroupping(GetVisibleFields(), allFields);
                    provider.Reset();
                }
                // The provider declined the grouping, so the descriptors it bound to its result
                // columns are wrapped again before the in-memory path reads the data; those still
                // wrapped (the provider declined the filter and bound none) are left as they are.
                if (provider != null && !groupingApplied)
                {
                    for (var k = 0; k < owner.Count; k++)
                    {
                        var f = owner[k];
                        if (f.PropertyDescriptors != null && !(f.PropertyDescriptors[0] is IndexedPropertyDescriptor))
                        {
                            owner[k].PropertyDescriptors = new PropertyDescriptor[] { new IndexedPropertyDescriptor(owner[k].PropertyDescriptors[0], k) };
                        }
                    }
                }
            }
            // Cleared again right before pivot groups are built here, so CreateGroups never starts
            // from a snapshot made before the provider calls.
            cachedSnapshot = null;
            if (HasPivoting)
                CreateGroups(data);
        }

        IEnumerable IDataTransformer.TransformItems(DataFieldCollection owner, IEnumerable data)
        {
            IEnumerable result = null;
            // When no transform is configured, the source is returned as it is.
            if (TranformsData)
            {
                if (HasPivoting || HasGrouping)
                {
                    if (HasPivoting)
                        CreateGroups(data);
                    else
                        ApplyDataPipeline(data);
                    // With paging, only the slice from pagingStartIndex of length pageSize is
                    // returned; otherwise (or when the provider grouped and paged already) the
                    // whole grouped view is built.
                    result = HasPaging && !groupingApplied
                        ? GetGroupedDataRange(pagingStartIndex, pageSize)
                        : BuildDataView();
                }
                else
                    result = ProcessDataPipeline(data);
            }
            else
                result = data;
            return result;
        }

        IEnumerable IDataTransformer.TransformItemRange(int start, int count, IEnumerable data, bool syncGroupExpanding)
        {
            var result = default(IEnumerable);

            // The fields are written directly instead of through PagingStartIndex and
            // PagingPageSize, so the property manager does not record these values.
            pagingStartIndex = start;
            pageSize = count;
            result = null;
            // With syncGroupExpanding set, the flat pipeline runs even when grouping or pivoting
            // is configured.
            if (!syncGroupExpanding && (HasPivoting || HasGrouping))
            {
                if (HasPivoting)
                    CreateGroups(data);
                else
                    ApplyDataPipeline(data);
                // The choice is the reverse of TransformItems' order of checks but has the same
                // effect: if the provider grouped, the whole view is returned; otherwise only the
                // requested slice is.
                result = groupingApplied
                    ? BuildDataView()
                    : GetGroupedDataRange(start, count);
            }
            else
            {
                // Records only the grouping fields that were missing from Sorting, so removing
                // them afterwards leaves Sorting as it was.
                var inserted = new List<DataField>();
                if (syncGroupExpanding)
                {
                    // The handler is detached so that the temporary insertions do not reach
                    // OnMonitoredCollectionChanged. Example: Grouping [A, B] and Sorting [B, C]; A
                    // is missing and goes in at index 0, giving [A, B, C]; B is already present
                    // and is skipped; inserted holds [A] and is removed later, restoring [B, C].
                    Sorting.CollectionChanged -=
                    new ListChangedEventHandler(OnMonitoredCollectionChanged);
                    for (var i = 0; i < Grouping.Count; i++)
                    {
                        if (!Sorting.Contains(Grouping[i]))
                        {
                            Sorting.Insert(i, Grouping[i]);
                            inserted.Add(Grouping[i]);
                        }
                    }
                    sortingFields.CollectionChanged +=
                    new ListChangedEventHandler(OnMonitoredCollectionChanged);
                }
                result = ProcessDataPipeline(data);
                // The grouping fields inserted above are removed from Sorting afterwards.
                if (syncGroupExpanding)
                {
                    sortingFields.CollectionChanged -=
                    new ListChangedEventHandler(OnMonitoredCollectionChanged);
                    foreach (var f in inserted)
                    {
                        Sorting.Remove(f);
                    }
                    sortingFields.CollectionChanged +=
                    new ListChangedEventHandler(OnMonitoredCollectionChanged);
                }
            }
            return result;
        }

        /// <summary>
        /// Re-links each persisted field collection against the owner's fields; a collection that
        /// was never created is skipped.
        /// </summary>
        void IDataAnalysisTransformer.ResolveReferences(DataFieldCollection owner)
        {
            if (pivotingFields != null)
                pivotingFields.Restore(owner);
            if (groupingFields != null)
                groupingFields.Restore(owner);
            if (sortingFields != null)
                sortingFields.Restore(owner);
        }

        /// <summary>
        ///   <para>Occurs when data in the list changes.</para>
        /// </summary>
        public event ListChangedEventHandler DataChanged
        {
            add
            {
                // Reads the delegate, combines, and swaps only if no other thread has changed it
                // in between; otherwise it retries with the newer value.
                var current = dataChanged;
                ListChangedEventHandler expected, updated;
                do
                {
                    expected = current;
                    updated = (ListChangedEventHandler)Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref dataChanged, updated, expected);
                }
                while (current != expected);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove.
                var current = dataChanged;
                ListChangedEventHandler expected, updated;
                do
                {
                    expected = current;
                    updated = (ListChangedEventHandler)Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange(ref dataChanged, updated, expected);
                }
                while (current != expected);
            }
        }

        private bool TranformsData
        {
            get
            {
                // Any one of these settings is enough to route TransformItems through the pipeline
                // instead of returning the source unchanged.
                return HasGrouping || HasPivoting || HasSorting || HasItemFiltering || HasGroupFiltering || HasPaging;
            }
        }

        private int PagingStartIndex
        {
            get
            {
                return pagingStartIndex;
            }
            set
            {
                // Persisted through the property manager, which returns the value that is stored.
                pagingStartIndex = propertyManager.Set(value, 9);
            }
        }

        private int PagingPageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                pageSize = propertyManager.Set(value, 8);
            }
        }

        /// <summary>
        /// Builds one row of the target table: with pivoting, the first two columns take dp and di,
        /// then the rowView values follow in the order of indexes. For example, with indexes [3, 0]
        /// the row is [dp, di, rowView[3], rowView[0]].
        /// </summary>
        private void AppendPivotRow(DataTable table, List<int> indexes, int dp, int di, DataRowView rowView)
        {
            var row = table.NewRow();
            var column = 0;
            if (HasPivoting)
            {
                row[column++] = dp;
                row[column++] = di;
            }
            foreach (var index in indexes)
                row[column++] = rowView[index];
            table.Rows.Add(row);
        }

        private bool HasPivoting
        {
            get
            {
                return pivotingFields != null && pivotingFields.Count != 0;
            }
        }

        private bool HasPaging
        {
            get
            {
                // Paging counts as set only with a positive page size and a non-negative start; a
                // page size of 0 turns it off.
                return pageSize > 0 && pagingStartIndex >= 0;
            }
        }

        private bool HasGrouping
        {
            get
            {
                return groupingFields != null && groupingFields.Count != 0;
            }
        }

        private bool HasThresholdGrouping
        {
            get
            {
                // Depends only on the condition; thresholdGroupTitle plays no part in this check.
                return thresholdCondition != null;
            }
        }
    }
}
