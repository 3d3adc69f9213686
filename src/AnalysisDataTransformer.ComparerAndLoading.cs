/*
 * Provides the record ordering and the loading of persisted settings for AnalysisDataTransformer.
 * RecordComparer orders two records field by field, and it falls back to a whole-record sorting
 * expression only when every field ties. GroupKey wraps an array of key items and leaves equality
 * to AreEqual. ReadProperties first hands the reader to propertyManager and then reads eleven
 * settings in index order from 0 to 10. Each setting it finds is stored, and each one missing from
 * the stream is reset unless the reader's style says to keep it; ReadPersistedState runs last. The
 * ShouldSerialize and Reset pairs expose the same indices to designer serialization.
 */
namespace SysaVo.WinForms.Data
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using SysaVo.WinForms.Internal;
	using SysaVo.WinForms.Data.Expressions;
	using StyleType = SysaVo.WinForms.Internal.PersistStyle;

	public sealed partial class AnalysisDataTransformer : IDataAnalysisTransformer, IDataTransformer, IPersistable, IPropertyManagerContainer
	{
		#region Nested Types

		private class RecordComparer : IComparer<object>, System.Collections.IComparer
		{
			private ISortingExpression sortingExpression;
			/// <summary>
			/// Per-field sort keys, tried in sequence. They may be null, and then only
			/// sortingExpression decides the order.
			/// </summary>
			private IEnumerable<DataField> records;
			private DataFieldCollection sortFields;
			/// <summary>
			/// Affects only how field values are compared and whether nulls are replaced. Each
			/// field's own SortDirection is a separate setting, and it flips the sign of the
			/// result.
			/// </summary>
			private bool descending;

			#region Construction

			public RecordComparer(IEnumerable<DataField> fields, DataFieldCollection grouping, ISortingExpression sortExpr,
				bool desc)
			{
				this.records = fields;
				this.sortFields = grouping;
				sortingExpression = sortExpr;
				this.descending = desc;
			}

			#endregion

			#region Methods

			/// <summary>
			/// Returns at the first field that gives a nonzero result, with the sign flipped for
			/// Descending fields. For example, a field that compares 3 to 5 gives a negative value,
			/// which becomes positive under SortDirection.Descending. When every field ties, res is
			/// still 0 after the loop.
			/// </summary>
			public int Compare(object x, object y)
			{
				int res = 0;

				if (records != null)
				{
					foreach (var fld in records)
					{
						if (fld.SortingExpression == null)
						{
							System.Collections.IComparer cmp;
							object xValue = fld.GetValue(x);
							object yValue = fld.GetValue(y);

							// Nulls are replaced only in descending mode and only for fields set
							// to AssumeValue. In every other case they reach the comparer
							// unchanged.
							if (descending && (fld.NullUsage == NullUsage.AssumeValue))
							{
								if (xValue == null)
									xValue = fld.NullValue;

								if (yValue == null)
									yValue = fld.NullValue;
							}

							// In descending mode the comparer comes from the field's group
							// membership; otherwise the field itself acts as the comparer.
							if (descending)
								cmp = fld.GroupMembership.GetComparer();
							else
								cmp = fld;

							res = cmp.Compare(xValue, yValue);
						}
						else
						{
							var xExpValue = fld.SortingExpression.Evaluate(x, fld);
							var yExpValue = fld.SortingExpression.Evaluate(y, fld);

							// A null key sorts before any non-null key, and two nulls tie. This
							// check comes first so that CompareTo is never called on a null.
							if (xExpValue == null)
								res = (yExpValue == null) ? 0 : -1;
							else
								res = xExpValue.CompareTo(yExpValue);
						}

						if (res != 0)
							return (fld.SortDirection == SortDirection.Descending) ? -res : res;
					}
				}

				// Reached only when all fields tied, so res is 0 here. Without an overall
				// expression the two records count as equal.
				if (sortingExpression == null)
					return res;

				// The overall expression is given the sortFields collection rather than a single
				// field. No field's direction negates its result.
				var xEvalValue = sortingExpression.Evaluate(x, sortFields);
				var yEvalValue = sortingExpression.Evaluate(y, sortFields);

				if (xEvalValue == null)
					return (yEvalValue == null) ? 0 : -1;

				return xEvalValue.CompareTo(yEvalValue);
			}

			/// <summary>
			/// Both interface forms forward to the public Compare, so generic and non-generic
			/// sorting APIs see the same ordering.
			/// </summary>
			int System.Collections.IComparer.Compare(object x, object y)
			{
				return Compare(x, y);
			}

			int IComparer<object>.Compare(object x, object y)
			{
				return Compare(x, y);
			}

			#endregion
		}

		private partial class GroupKey<T>
		{
			private const string separator = "-";
			private T[] items;

			#region Properties

			public T[] GetItems()
			{
				return items;
			}

			private void SetItems(T[] value)
			{
				items = value;
			}

			#endregion

			#region Construction

			public GroupKey(T[] elements)
			{
				SetItems(elements);
			}

			#endregion

			#region Methods

			/// <summary>
			/// Equality is delegated to AreEqual. The cast yields null for objects that are not
			/// GroupKey&lt;T&gt;.
			/// </summary>
			public override bool Equals(object obj)
			{
				return AreEqual(this, obj as GroupKey<T>);
			}

			#endregion
		}

		#endregion

		#region Construction

		static AnalysisDataTransformer()
		{
			// The position of each name matches the index that property uses with propertyManager
			// in ReadProperties, from Pivoting at 0 to EnableUI at 10. Keep the two in step when
			// adding or moving a property.
			persistedPropertyNames = new string[] {"Pivoting", "Grouping", "Sorting", "SortingExpression",
				"ItemsFilter", "GroupsFilter", "ThresholdGroupFilter", "ThresholdGroupTitle", "PagingPageSize",
				"PagingStartIndex", "EnableUI"};
		}

		#endregion

		#region Methods

		private void ReadProperties(IPersistReader reader)
		{
			bool resetMissing;
			bool found;
			DataFieldCollection loadedPivoting;
			DataFieldCollection loadedGrouping;
			DataFieldCollection loadedSorting;
			ISortingExpression loadedSortingExpression;
			IFilteringCondition loadedItemsFilter;
			IFilteringCondition loadedGroupsFilter;
			IFilteringCondition loadedThresholdFilter;
			string loadedTitle;
			int loadedPageSize;
			int loadedStartIndex;
			bool enableUI;
			// Runs before the per-property reads, all of which query propertyManager by index.
			propertyManager.Load(reader);

			// Resets happen only when the ApplyProperties bit is clear in the reader's style; with the
			// bit set, properties missing from the stream keep their current values.
			resetMissing = ((reader.Style & PersistStyle.ApplyProperties) == 0);
			// found is cleared before every property. Otherwise a value found for the previous
			// property would suppress this property's reset whenever ShouldSerialize skips the
			// read.
			found = false;

			if (propertyManager.ShouldSerialize(reader, 0))
			{
				// The field takes the value returned by Set, not the loaded collection directly.
				loadedPivoting = (DataFieldCollection) reader.ReadCollection("Pivoting", pivotingFields, typeof(DataFieldCollection), null, out found);

				if (found)
					pivotingFields = propertyManager.Set<DataFieldCollection>(loadedPivoting, 0);
			}

			// For example, when resetMissing is true and the stream has no Pivoting entry, found
			// stays false and slot 0 is reset with a null default.
			if (resetMissing && !found)
				pivotingFields = propertyManager.Reset<DataFieldCollection>(0, null);

			found = false;

			if (propertyManager.ShouldSerialize(reader, 1))
			{
				loadedGrouping = (DataFieldCollection) reader.ReadCollection("Grouping", groupingFields, typeof(DataFieldCollection), null, out found);

				if (found)
					groupingFields = propertyManager.Set<DataFieldCollection>(loadedGrouping, 1);
			}

			if (resetMissing && !found)
				groupingFields = propertyManager.Reset<DataFieldCollection>(1, null);

			found = false;

			if (propertyManager.ShouldSerialize(reader, 2))
			{
				loadedSorting = (DataFieldCollection) reader.ReadCollection("Sorting", sortingFields, typeof(DataFieldCollection), null, out found);

				if (found)
					sortingFields = propertyManager.Set<DataFieldCollection>(loadedSorting, 2);
			}

			if (resetMissing && !found)
				sortingFields = propertyManager.Reset<DataFieldCollection>(2, null);

			found = false;

			if (propertyManager.ShouldSerialize(reader, 3))
			{
				loadedSortingExpression = (ISortingExpression) reader.ReadObject("SortingExpression", sortingExpression, null, out found);

				if (found)
					sortingExpression = propertyManager.Set<ISortingExpression>(loadedSortingExpression, 3);
			}

			if (resetMissing && !found)
				sortingExpression = propertyManager.Reset<ISortingExpression>(3, null);

			found = false;

			if (propertyManager.ShouldSerialize(reader, 4))
			{
				loadedItemsFilter = (IFilteringCondition) reader.ReadObject("ItemsFilter", itemsFilter, null, out found);

				if (found)
					itemsFilter = propertyManager.Set<IFilteringCondition>(loadedItemsFilter, 4);
			}

			if (resetMissing && !found)
				itemsFilter = propertyManager.Reset<IFilteringCondition>(4, null);

			found = false;

			if (propertyManager.ShouldSerialize(reader, 5))
			{
				loadedGroupsFilter = (IFilteringCondition) reader.ReadObject("GroupsFilter", groupFilter, null, out found);

				if (found)
					groupFilter = propertyManager.Set<IFilteringCondition>(loadedGroupsFilter, 5);
			}

			if (resetMissing && !found)
				groupFilter = propertyManager.Reset<IFilteringCondition>(5, null);

			found = false;

			if (propertyManager.ShouldSerialize(reader, 6))
			{
				loadedThresholdFilter = (IFilteringCondition) reader.ReadObject("ThresholdGroupFilter", thresholdCondition, null, out found);

				if (found)
					thresholdCondition = propertyManager.Set<IFilteringCondition>(loadedThresholdFilter, 6);
			}

			if (resetMissing && !found)
				thresholdCondition = propertyManager.Reset<IFilteringCondition>(6, null);

			found = false;

			if (propertyManager.ShouldSerialize(reader, 7))
			{
				loadedTitle = null;
				// Read reports through its return value whether the entry existed, and loadedTitle
				// receives the value only in that case.
				found = reader.Read("ThresholdGroupTitle", ref loadedTitle);

				if (found)
					thresholdGroupTitle = propertyManager.Set<string>(loadedTitle, 7);
			}

			// The title's reset goes through the same index 7.
			if (resetMissing && !found)
				ResetThresholdGroupTitle();

			found = false;

			if (propertyManager.ShouldSerialize(reader, 8))
			{
				loadedPageSize = 0;
				found = reader.Read("PagingPageSize", ref loadedPageSize);

				if (found)
					pageSize = propertyManager.Set<int>(loadedPageSize, 8);
			}

			// Goes through the public reset method, which uses slot 8 with a default of 0.
			if (resetMissing && !found)
				ResetPagingPageSize();

			found = false;

			if (propertyManager.ShouldSerialize(reader, 9))
			{
				loadedStartIndex = 0;
				found = reader.Read("PagingStartIndex", ref loadedStartIndex);

				if (found)
					pagingStartIndex = propertyManager.Set<int>(loadedStartIndex, 9);
			}

			if (resetMissing && !found)
				ResetPagingStartIndex();

			found = false;

			// EnableUI does not use propertyManager. It is assigned through its property, and when
			// it is missing and resets apply it is set to true instead of being reset by index.
			if (propertyManager.ShouldSerialize(reader, 10))
			{
				enableUI = false;
				found = reader.Read("EnableUI", ref enableUI);

				if (found)
					EnableUI = enableUI;
			}

			if (resetMissing && !found)
				EnableUI = true;

			// Reads the remaining persisted state only after all eleven indexed properties are
			// settled.
			ReadPersistedState(reader);
		}

		/// <summary>
		/// Under the ShouldSerialize naming convention of System.ComponentModel, designer
		/// serialization writes ThresholdGroupTitle only while slot 7 is marked as set.
		/// </summary>
		private bool ShouldSerializeThresholdGroupTitle()
		{
			return propertyManager.IsSet(7);
		}

		/// <summary>
		/// Hidden from editor IntelliSense but still public, so that the Reset naming convention
		/// can find it.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetThresholdGroupTitle()
		{
			thresholdGroupTitle = propertyManager.Reset<string>(7, null);
		}

		private bool ShouldSerializePagingPageSize()
		{
			return propertyManager.IsSet(8);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetPagingPageSize()
		{
			// Resets slot 8 with 0 as the default and stores the returned value in pageSize.
			pageSize = propertyManager.Reset<int>(8, 0);
		}

		private bool ShouldSerializePagingStartIndex()
		{
			return propertyManager.IsSet(9);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void ResetPagingStartIndex()
		{
			// Same pattern as the page size, using slot 9 and a default of 0.
			pagingStartIndex = propertyManager.Reset<int>(9, 0);
		}
		#endregion
	}
}
