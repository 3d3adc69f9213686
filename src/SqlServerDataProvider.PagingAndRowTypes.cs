using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed partial class SqlServerDataProvider
	{
		bool FormattingGrouping;
		bool UseAggregationFunction;
		DataFieldList<string> quotedNameCache;
		DataFieldList<DataField> cachedFieldFilter;
		DataFieldList<DataField> defaultFormatter;

		/// <summary>
		/// (-1, -1), or any negative start or empty page, turns paging off.
		/// </summary>
		bool IQueryableDataProvider.ApplyPaging(int startItem, int count)
		{
			InitializeReader();
			if (startItem < 0 || count <= 0)
			{
				StartIndex = null;
				PageCount = null;
			}
			else
			{
				StartIndex = startItem;
				PageCount = count;
			}
			return true;
		}

		void IQueryableDataProvider.Reset()
		{
			ResetQueryState(true);
		}

		/// <summary>
		/// Opens the reader on the query built from the transformations pushed so far.
		/// </summary>
		private void InitializeCounter()
		{
			OpenDataReader();
		}

		/// <summary>
		/// Group rows carry their detail commands, so all of them are read before any is used.
		/// </summary>
		private IEnumerator CreateFieldEnumerator()
		{
			LoadRows();
			return CachedValues.GetEnumerator();
		}

		/// <summary>
		/// False while nothing is pushed; the select command's text is then sent as it is.
		/// </summary>
		private bool TransformData
		{
			get { return HasGrouping || ItemLevelFiltering != null || SortingFields != null || SortingExpression != null || HasPaging; }
		}

		private bool HasPaging
		{
			get { return StartIndex.HasValue && PageCount.HasValue; }
		}

		private bool HasGroupFilter
		{
			get { return GroupLevelFiltering != null; }
		}

		/// <summary>
		/// The rows of the page by their row number, which starts at 1; the bounds are parameters.
		/// </summary>
		private string PagingString
		{
			get
			{
				return string.Format("[{0}] between {1} and {2}", RowNumberFunction,
					AddSelectParameter(StartIndex.Value + 1, typeof(int)), AddSelectParameter(StartIndex.Value + PageCount.Value, typeof(int)));
			}
		}

		/// <summary>
		/// Numbers the rows in the sort order; without one, in the order they come.
		/// </summary>
		private string RowNumberFieldString
		{
			get
			{
				string sorting = SortingString;
				if (sorting.Length == 0)
					sorting = "(select null)";
				return string.Format("{0}() OVER(ORDER BY {1}) as [{0}]", RowNumberFunction, sorting);
			}
		}

		private sealed class GroupingContext
		{
			public SqlServerDataProvider Provider;
			public List<DataField> Fields;

			public string Selector(DataField field)
			{
				return Provider.FormatSelectColumn(field);
			}
		}

		/// <summary>
		/// Matches the rows of one group: KeyColumns holds, per grouping field, the parameter or column
		/// that gives the group's key.
		/// </summary>
		private sealed class FilterContext
		{
			public Dictionary<DataField, string> KeyColumns;
			public SqlServerDataProvider Owner;

			public string Selector(DataField field)
			{
				return string.Format("[{0}] = {1}", field.DataPath, KeyColumns[field]);
			}

			public string Selector(KeyValuePair<DataField, TreeGroupingExpression> expression)
			{
				return string.Format("({0}) = {1}", Owner.FormatOperand(expression.Value.Tree), KeyColumns[expression.Key]);
			}
		}

		/// <summary>
		/// A row of a query's result, read by column index.
		/// </summary>
		internal sealed class GroupRow
		{
			private object[] values;

			public GroupRow(object[] values, ItemProperties properties)
			{
				this.values = values;
			}

			public object[] GetValues()
			{
				return values;
			}
		}

		/// <summary>
		/// A row of a group, read by its detail command; its columns are the fields in order.
		/// </summary>
		private sealed class LookupRow : IDataGroupItem
		{
			private object[] values;
			private IDataGroup parent;

			public LookupRow(object[] values)
			{
				this.values = values;
			}

			public object GetValue(int index)
			{
				return values[index];
			}

			public IDataGroup Parent
			{
				get { return parent; }
				set { parent = value; }
			}
		}

		/// <summary>
		/// A group of the grouped query: its key and aggregates by column index, its row count, and
		/// its rows, which the detail command reads on first use.
		/// </summary>
		private sealed class NodeRow : IDataGroup
		{
			private ItemProperties properties;
			private object[] values;
			private int itemCount;
			private List<DataField> groupingFields;
			private IDbCommand detailCommand;
			private IIndexableEnumerable<DataField> allFields;
			private List<IDataGroupItem> items;
			private IDataGroup parent;

			public NodeRow(ItemProperties properties, object[] values, int itemCount, List<DataField> groupingFields,
				Dictionary<DataField, IDbDataParameter> keyParameters, IIndexableEnumerable<DataField> allFields, IDbCommand detailCommand)
			{
				this.properties = properties;
				this.values = values;
				this.itemCount = itemCount;
				this.groupingFields = groupingFields;
				this.detailCommand = detailCommand;
				this.allFields = allFields;
			}

			public object[] GetValues()
			{
				return values;
			}

			private List<IDataGroupItem> Items
			{
				get
				{
					if (items == null)
					{
						List<IDataGroupItem> rows = new List<IDataGroupItem>();
						if (detailCommand.Connection.State != ConnectionState.Open)
							detailCommand.Connection.Open();
						using (IDataReader reader = detailCommand.ExecuteReader())
						{
							while (reader.Read())
							{
								object[] row = new object[reader.FieldCount];
								reader.GetValues(row);
								LookupRow item = new LookupRow(row);
								item.Parent = this;
								rows.Add(item);
							}
						}
						items = rows;
					}
					return items;
				}
			}

			/// <summary>
			/// The count the grouped query gave, so counting reads no rows.
			/// </summary>
			public int Count
			{
				get { return itemCount; }
			}

			public IDataGroupItem this[int index]
			{
				get { return Items[index]; }
			}

			public IEnumerator<IDataGroupItem> GetEnumerator()
			{
				return Items.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return Items.GetEnumerator();
			}

			public bool ContainsGroups
			{
				get { return false; }
			}

			public string Title
			{
				get { return GetDisplayValue(groupingFields[groupingFields.Count - 1]); }
			}

			/// <summary>
			/// A grouping field shows the title of its group, made from the group's first row as in memory.
			/// </summary>
			public string GetDisplayValue(DataField field)
			{
				if (groupingFields.Contains(field) && Count > 0)
					return field.GroupMembership.CreateGroupFromValue(field.GetValue(this[0]), field.SortDirection, allFields as DataFieldCollection).Title;
				return field.FormatValue(field.GetValue(this));
			}

			public PropertyDescriptorCollection Properties
			{
				get { return new PropertyDescriptorCollection(properties.ToArray(), true); }
			}

			public IDataGroup Parent
			{
				get { return parent; }
				set { parent = value; }
			}
		}

		private sealed partial class ColumnDescriptor
		{
			private bool allowNull;

			public void SetAllowNull(bool value)
			{
				this.allowNull = value;
			}

			bool IDataBoundPropertyDescriptor.AllowNull
			{
				get { return allowNull; }
			}

			/// <summary>
			/// The schema row the descriptor is built from is not kept.
			/// </summary>
			object IDataBoundPropertyDescriptor.UnderlyingObject
			{
				get { return null; }
			}
		}
	}
}
