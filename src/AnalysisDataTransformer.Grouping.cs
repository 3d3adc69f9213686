/*
 * Builds the cached group tree for the analysis from the visible fields, which are the grouping
 * fields followed by the pivoting fields. A source that is an IQueryableDataProvider can take over
 * grouping, group filtering, sorting and paging; any step it does not perform is done here. Each
 * item's group definitions are compared with the previous item's, and the first level that differs
 * closes the open group and opens new nodes. Deepest groups that pass ThresholdGroupFilter are
 * then moved into a single titled threshold group. CreateGroups then turns the groups at grouping
 * depth into records, and both entry points return early while cachedSnapshot is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;

using SysaVo.WinForms;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	#region Class AnalysisDataTransformer
	public sealed partial class AnalysisDataTransformer : IDataAnalysisTransformer
	{
		/// <summary>
		/// Executes the analysis process with the specified transformer's settings.
		/// </summary>
		private void ApplyDataPipeline(IEnumerable data)
		{
			if (cachedSnapshot != null)
				return;

			dataSource = null;
			IIndexableEnumerable<DataField> visibleFields = GetVisibleFields();
			data = ApplyGroupingFilter(visibleFields, data);

			IQueryableDataProvider qds = data as IQueryableDataProvider;
			if (qds != null)
			{
				groupingApplied = qds.ApplyGroupping(visibleFields, allFields);
				// The &= keeps a pending flag set unless the provider did the work. Filtering and
				// sorting are only offered to the provider once it has accepted grouping.
				groupFilterPending &= !groupingApplied || !qds.ApplyGroupLevelFiltering(GroupsFilter, allFields);
				sortPending &= !groupingApplied || !qds.ApplySorting(Sorting, SortingExpression, allFields);
				if (groupingApplied)
					qds.ApplyPaging(pagingStartIndex, pageSize);
			}

			PropertyDescriptorCollection properties = allFields.GetPropertyDescriptors();
			cachedSnapshot = new GroupTree(visibleFields.Count, properties, groupingApplied);
			thresholdGroup = null;
			int aggregateColumnsOffset = cachedSnapshot.GetLevelCount() - 2;
			// The two arrays take turns: template receives the current item's definitions and
			// tempGroups holds the previous ones. Both start empty, so the first item differs at
			// level 0 and opens every level.
			DataField.GroupDefinition[] template = new DataField.GroupDefinition[aggregateColumnsOffset];
			DataField.GroupDefinition[] tempGroups = new DataField.GroupDefinition[aggregateColumnsOffset];

			bool first = true;
			GroupNode group = cachedSnapshot.GetRoot();
			foreach (object item in data)
			{
				first = false;

				IDataGroupItem groupItem = item as IDataGroupItem;
				if (groupItem == null)
					groupItem = new GroupItemAdapter(allFields, item);

				// A result of -1 means the item fits the open groups. With no definitions it is
				// always -1, so every item goes into the root.
				int shift = ResolveGroupIndex(template, tempGroups, groupItem, visibleFields);
				if (shift >= 0)
				{
					// Closing the previous group can lower shift when that group is filtered out,
					// so OpenNodes then reopens more levels. For example, with two definitions,
					// shift 1 opens one node and shift 0 opens two.
					if (group != cachedSnapshot.GetRoot())
						AssignGroupRanges(group, groupFilterPending, ref shift, aggregateColumnsOffset);

					group = cachedSnapshot.OpenNodes(aggregateColumnsOffset - shift, properties, template, visibleFields);
					SwapGroupDefinitions(ref template, ref tempGroups);
				}

				bool skip = false;
				// When the provider did the grouping, each item is itself a group and is filtered
				// one by one.
				if (groupingApplied && groupFilterPending)
					skip = !GroupsFilter.Evaluate((IDataGroup)groupItem, allFields);

				if (!skip)
					group.AddItem(groupItem);
			}

			if (!first)
			{
				// A start of -1 makes AssignGroupRanges aggregate all `levels` ancestors, so the
				// last branch is totalled up to the root.
				int start = -1;
				AssignGroupRanges(group, groupFilterPending, ref start, aggregateColumnsOffset);
			}

			if (HasThresholdGrouping)
			{
				IIndexableEnumerable nonBoundGroups = cachedSnapshot.GetDeepestGroups();
				for (int i = 0; i < nonBoundGroups.Count; ++i)
				{
					IDataGroup candidate = (IDataGroup)nonBoundGroups[i];
					// The threshold group is never moved into itself.
					bool allow = candidate != thresholdGroup && ThresholdGroupFilter.Evaluate(candidate, allFields);
					if (!allow)
						continue;

					IDataGroup parent = ((IDataGroupItem)candidate).Parent;
					GroupNode.Detach(candidate);
					// Stepping back makes the next pass read the same index again after the
					// detach.
					--i;
					if (thresholdGroup == null)
					{
						// With provider grouping, the threshold group goes under the first
						// candidate's parent and uses the last visible field; otherwise a fresh
						// branch of searchStart levels is opened from the last template.
						int searchStart = visibleFields.Count;
						if (groupingApplied)
						{
							thresholdGroup = new GroupNode(properties, null, new List<IDataGroupItem>(), visibleFields[searchStart - 1]);
							thresholdGroup.SetTitle(ThresholdGroupTitle);
							((GroupNode)parent).AddGroup(thresholdGroup);
						}
						else
						{
							thresholdGroup = cachedSnapshot.OpenNodes(searchStart, properties, template, visibleFields);
							thresholdGroup.SetTitle(ThresholdGroupTitle);
						}
					}
					thresholdGroup.AddGroup(candidate);
				}
				if (thresholdGroup != null)
				{
					int start = cachedSnapshot.GetThresholdStartLevel();
					AssignGroupRanges(thresholdGroup, groupFilterPending, ref start, visibleFields.Count);
				}
			}
		}

		/// <summary>
		/// Fills the current group definitions for the specified item and returns
		/// the first level at which the item leaves the previous groups, or -1.
		/// </summary>
		private int ResolveGroupIndex(DataField.GroupDefinition[] current, DataField.GroupDefinition[] previous, IDataGroupItem item, IIndexableEnumerable<DataField> fields)
		{
			int changedLevel = -1;
			for (int i = 0; i < current.Length; i++)
			{
				DataField field = fields[i];
				object value = field.GetValue(item);
				// Only AssumeValue replaces null; otherwise null is grouped as its own value.
				if (value == null && field.NullUsage == NullUsage.AssumeValue)
					value = field.NullValue;

				DataField.GroupDefinition previousGroup = previous[i];
				// Lower levels are still compared after a change. For example, previous (A, X) and
				// item (B, X) returns 0 and reuses X's definition.
				if (previousGroup != null && previousGroup.Belongs(value))
				{
					current[i] = previous[i];
				}
				else
				{
					current[i] = field.GroupMembership.CreateGroupFromValue(value, field.SortDirection, allFields);
					if (changedLevel < 0)
						changedLevel = i;
				}
			}
			return changedLevel;
		}

		private void AssignGroupRanges(GroupNode node, bool filterGroups, ref int startLevel, int levels)
		{
			AggregateColumns(node);
			IDataGroup parent = node.Parent;
			// The filter runs after AggregateColumns, so the node's data is already filled when it
			// is evaluated.
			if (filterGroups && !GroupsFilter.Evaluate(node, allFields))
			{
				int depth = node.GetDepth();
				GroupNode.Detach(node);
				// A filtered-out node is detached and keeps the start level at or above its own
				// depth, so its ancestors are re-aggregated without it.
				startLevel = Math.Min(startLevel, levels - depth);
			}

			// With levels 2: startLevel 1 aggregates no ancestor, 0 aggregates the parent, and -1
			// aggregates two ancestors.
			for (int i = 0; i < levels - startLevel - 1; i++)
			{
				AggregateColumns((GroupNode)parent);
				parent = ((IDataGroupItem)parent).Parent;
			}
		}

		private void AggregateColumns(GroupNode node)
		{
			// Each aggregate is stored in the slot matching the field's index in allFields.
			for (int i = 0; i < allFields.Count; i++)
				node.SetData(i, allFields[i].AggregateGroup(node));
		}

		/// <summary>
		/// Returns the grouping fields followed by the pivoting fields.
		/// </summary>
		private IIndexableEnumerable<DataField> GetVisibleFields()
		{
			if (HasPivoting)
			{
				int count = pivotingFields.Count;
				if (HasGrouping)
					count += groupingFields.Count;

				DataField[] fields = new DataField[count];
				int index = 0;
				if (HasGrouping)
				{
					foreach (DataField field in groupingFields)
						fields[index++] = field;
				}
				foreach (DataField field in pivotingFields)
					fields[index++] = field;

				return IndexableEnumerable<DataField>.FromArray(fields);
			}

			// This returns groupingFields itself, while the pivoting case builds a new array.
			if (HasGrouping)
				return groupingFields;

			return IndexableEnumerable<DataField>.FromArray(new DataField[0]);
		}

		private void CreateGroups(IEnumerable data)
		{
			if (cachedSnapshot != null)
				return;

			ApplyDataPipeline(data);
			Dictionary<GroupKey<object>, int> keyIndexes = new Dictionary<GroupKey<object>, int>();
			List<GroupKey<object>> keys = new List<GroupKey<object>>();
			// Only grouping fields are counted, so records are taken at grouping depth and the
			// pivoting levels stay beneath them.
			int levels = 0;
			if (HasGrouping)
				levels += groupingFields.Count;

			IIndexableEnumerable groups = cachedSnapshot.DeepLeaves(levels);
			IDataGroup[] records = new IDataGroup[groups.Count];
			int recordIndex = 0;
			foreach (IDataGroupItem item in (IEnumerable)groups)
			{
				IDataGroup group = (IDataGroup)item;
				List<int> indexes = new List<int>();
				// keyIndexes and keys are shared by all groups, and every record receives the same
				// keys list that later feeds ApplyPropertyDescriptors.
				List<IDataGroupItem> items = CollectGroupItems(levels, group, indexes, keyIndexes, keys);
				records[recordIndex++] = new GroupRecord(group, items, indexes.ToArray(), keys, group.Title);
			}

			cachedSnapshot.SetRecords(levels, records);
			ApplyPropertyDescriptors(keys);
		}
	}
	
	#endregion
}
