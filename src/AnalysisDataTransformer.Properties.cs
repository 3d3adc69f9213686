using System.ComponentModel;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// Defines data transformation settings (pivoting, grouping, summarizing, sorting, grouping and items filtering, paging) and performs the transformation (analysis).
	/// </summary>
	public sealed partial class AnalysisDataTransformer : IDataAnalysisTransformer, IDataTransformer, IPersistable, IPropertyManagerContainer
	{
		#region Internal

		private bool HasSortingFields
		{
			get { return Sorting.Count > 0; }
		}

		private bool HasSortingExpression
		{
			get { return SortingExpression != null; }
		}

		private bool HasSorting
		{
			// Sorting applies when either an expression or at least one sorting field is set.
			get { return HasSortingExpression || HasSortingFields; }
		}

		private bool HasItemFiltering
		{
			get { return ItemsFilter != null; }
		}

		private bool HasGroupFiltering
		{
			get { return GroupsFilter != null; }
		}

		/// <summary>
		/// Only the array references are exchanged. The elements are not copied.
		/// </summary>
		private static void SwapGroupDefinitions(ref DataField.GroupDefinition[] left, ref DataField.GroupDefinition[] right)
		{
			DataField.GroupDefinition[] temp = left;
			left = right;
			right = temp;
		}

		/// <summary>
		/// Every settings change ends here: the cached field list, snapshot and items are cleared
		/// so the next read recomputes, then listeners get the original sender and arguments.
		/// </summary>
		private void OnMonitoredCollectionChanged(object sender, ListChangedEventArgs e)
		{
			// A change to a field collection marks its slot as set, so that Save writes it.
			int slot = sender == pivotingFields ? 0 : sender == groupingFields ? 1 : sender == sortingFields ? 2 : -1;
			if (slot >= 0)
				propertyManager.Set(slot);
			allFields = null;
			cachedSnapshot = null;
			cachedItems = null;
			if (dataChanged != null)
				dataChanged(sender, e);
		}

		#endregion

		/// <summary>
		/// Gets or sets collection of observable <see cref="DataField"/> objects that specify got pivot table fields.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
		public DataFieldCollection Pivoting
		{
			get
			{
				// The collection is created on first read and subscribed once, so adding or
				// removing fields clears the caches.
				if (pivotingFields == null)
				{
					pivotingFields = new DataFieldCollection();
					pivotingFields.CollectionChanged += OnMonitoredCollectionChanged;
				}
				return pivotingFields;
			}
			set
			{
				// Subscribed as the getter does, so changes to the new collection clear the caches.
				pivotingFields = propertyManager.Set(value, 0);
				if (pivotingFields != null)
					pivotingFields.CollectionChanged += OnMonitoredCollectionChanged;
				OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		/// <summary>
		/// Gets or sets collection of observable <see cref="DataField"/> objects that specify used grouping.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
		public DataFieldCollection Grouping
		{
			get
			{
				if (groupingFields == null)
				{
					groupingFields = new DataFieldCollection();
					groupingFields.CollectionChanged += OnMonitoredCollectionChanged;
				}
				return groupingFields;
			}
			set
			{
				// Subscribed as the getter does, so changes to the new collection clear the caches.
				groupingFields = propertyManager.Set(value, 1);
				if (groupingFields != null)
					groupingFields.CollectionChanged += OnMonitoredCollectionChanged;
				OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
			}
		}

		/// <summary>
		/// Gets collection of observable <see cref="DataField"/> objects that specify used sorting fields.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), NotifyParentProperty(true)]
		public DataFieldCollection Sorting
		{
			get
			{
				if (sortingFields == null)
				{
					sortingFields = new DataFieldCollection();
					sortingFields.CollectionChanged += OnMonitoredCollectionChanged;
				}
				return sortingFields;
			}
		}

		/// <summary>
		/// Gets or sets observable <see cref="ISortingExpression"/> that specifies used sorting expression.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ISortingExpression SortingExpression
		{
			get
			{
				return sortingExpression;
			}
			set
			{
				// The reference check stops reassigning the same instance from clearing caches and
				// raising events.
				if (sortingExpression != value)
				{
					// Persistable expressions are stored through the property manager under their
					// own slot number. Other values are kept as given.
					if (value is IPersistable)
						sortingExpression = propertyManager.Set(value, 3);
					else
						sortingExpression = value;
					// Index -1 marks a change to the whole setting rather than to a position in a
					// list.
					OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
				}
			}
		}

		/// <summary>
		/// Gets or sets observable <see cref="IFilteringCondition"/> that specifies used items filter.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IFilteringCondition ItemsFilter
		{
			get
			{
				return itemsFilter;
			}
			set
			{
				if (itemsFilter != value)
				{
					if (value is IPersistable)
						itemsFilter = propertyManager.Set(value, 4);
					else
						itemsFilter = value;
					OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
				}
			}
		}

		/// <summary>
		/// Gets or sets observable <see cref="IFilteringCondition"/> that specifies used groups filter.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IFilteringCondition GroupsFilter
		{
			get
			{
				return groupFilter;
			}
			set
			{
				if (groupFilter != value)
				{
					if (value is IPersistable)
						groupFilter = propertyManager.Set(value, 5);
					else
						groupFilter = value;
					OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
				}
			}
		}

		/// <summary>
		/// Gets or sets maximal count of returned groups.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Top
		{
			get
			{
				return pageSize;
			}
			set
			{
				// A positive value pages from the first group, so Top = 10 gives start 0 and size
				// 10. Zero or a negative value sets both to -1 and turns paging off.
				if (value > 0)
				{
					PagingStartIndex = 0;
					PagingPageSize = value;
				}
				else
				{
					PagingStartIndex = -1;
					PagingPageSize = -1;
				}
				// This runs even when the value is unchanged, so setting Top always clears the
				// caches.
				OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
			}
		}

		/// <summary>
		/// Gets or sets value whether data transformation settings user interface can be shown (to user or designer).
		/// </summary>
		[DefaultValue(true)]
		public bool EnableUI
		{
			get
			{
				return enableUI;
			}
			set
			{
				enableUI = value;
			}
		}

		/// <summary>
		/// Gets or sets group filtering condition that will be logically "or"ed with other groups to make a single group named using <see cref="ThresholdGroupTitle"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IFilteringCondition ThresholdGroupFilter
		{
			get
			{
				return thresholdCondition;
			}
			set
			{
				if (thresholdCondition != value)
				{
					if (value is IPersistable)
						thresholdCondition = propertyManager.Set(value, 6);
					else
						thresholdCondition = value;
					OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
				}
			}
		}

		/// <summary>
		/// Gets or sets the title of a group that contains the data satisfying filter supplied to <see cref="ThresholdGroupFilter"/>.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string ThresholdGroupTitle
		{
			get
			{
				return thresholdGroupTitle;
			}
			set
			{
				// An equal title returns early, so cached results survive a redundant set.
				if (thresholdGroupTitle == value) return;
				thresholdGroupTitle = propertyManager.Set(value, 7);
				OnMonitoredCollectionChanged(this, new ListChangedEventArgs(ListChangedType.ItemChanged, -1));
			}
		}

		#region Serialization Methods

		/// <summary>
		/// Collections restored from persisted state are assigned straight to the fields and skip
		/// the lazy getters, so they are subscribed here to keep cache invalidation working.
		/// </summary>
		private void ReadPersistedState(IPersistReader reader)
		{
			if (pivotingFields != null)
				pivotingFields.CollectionChanged += OnMonitoredCollectionChanged;
			if (groupingFields != null)
				groupingFields.CollectionChanged += OnMonitoredCollectionChanged;
			if (sortingFields != null)
				sortingFields.CollectionChanged += OnMonitoredCollectionChanged;
		}

		#endregion
	}
}
