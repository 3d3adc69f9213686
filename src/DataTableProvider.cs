/*
 * Presents a DataTable as an indexable, enumerable data provider that exposes one property
 * descriptor per column and hides rows marked Deleted. Setting the DataTable property moves the
 * table event subscriptions to the new table and drops the cached row array. Each RowDeleted,
 * RowChanged or ColumnChanged event raises DataChanged as a Reset, which also clears the cache so
 * the next index, count or enumeration rebuilds it from Rows.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using SysaVo.WinForms.Data.Internal;

using System.Data;
namespace SysaVo.WinForms.Data
{
    public sealed class DataTableProvider : SysaVo.WinForms.Data.Internal.IRandomAccessDataProvider, IObservableDataProvider,
        SysaVo.WinForms.Internal.IIndexableEnumerable
    {
        DataTable m_dataTable;
        // The rows not marked Deleted, in Rows order; built on first use after each change.
        DataRow[] m_currentRows;

        /// <summary>
        /// The handlers are created once and kept so ChangeDataTable can remove the very instances
        /// it added.
        /// </summary>
        private DataRowChangeEventHandler m_deleteEventHandler;
        private DataColumnChangeEventHandler m_columnChangedEventHandler;
        private DataRowChangeEventHandler m_changedEventHandler;
        
        
        public DataTableProvider()
        {
            m_deleteEventHandler = new DataRowChangeEventHandler(OnDataRowDeleted);
            m_columnChangedEventHandler = new DataColumnChangeEventHandler(OnColumnChanged);
            m_changedEventHandler = new DataRowChangeEventHandler(OnDataRowChanged);
        }


        /// <summary>
        /// Chains to the parameterless constructor so the handlers exist before the setter
        /// subscribes them.
        /// </summary>
        public DataTableProvider(DataTable dt) : this()
        {
            DataTable = dt;
        }

        /// <summary>
        /// Every table event maps to a Reset with index -1, so no row position is reported and
        /// OnDataChanged discards the cached rows.
        /// </summary>
        void OnDataRowDeleted(Object sender, DataRowChangeEventArgs args)
        {
            OnDataChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        void OnDataRowChanged(Object sender, DataRowChangeEventArgs args)
        {
            OnDataChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// A single field assignment outside an edit can raise both ColumnChanged and RowChanged,
        /// so listeners may get two Resets for one change.
        /// </summary>
        void OnColumnChanged(Object sender, DataColumnChangeEventArgs e)
        {
            OnDataChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Runs before m_dataTable is overwritten, because it unsubscribes from the old table still
        /// held there. Null detaches only, and assigning the same table again removes and then
        /// re-adds, leaving one subscription of each.
        /// </summary>
        private void ChangeDataTable(DataTable table)
        {
            if (m_dataTable != null)
            {
                m_dataTable.RowDeleted -= m_deleteEventHandler;
                m_dataTable.ColumnChanged -= m_columnChangedEventHandler;
                m_dataTable.RowChanged -= m_changedEventHandler;
            }

            if (table != null)
            {
                table.RowDeleted += m_deleteEventHandler;
                table.ColumnChanged += m_columnChangedEventHandler;
                table.RowChanged += m_changedEventHandler;
            }
        }

        public DataTable DataTable
        {
            get
            {
                return m_dataTable;
            }
            set
            {
                ChangeDataTable(value);
                m_dataTable = value;
                m_currentRows = null;
            }
        }

        ListChangedEventHandler _DataChanged;

        /// <summary>
        /// Reads the current delegate, combines it, and publishes only if no other thread replaced
        /// it meanwhile. Otherwise it retries with the fresh value.
        /// </summary>
        public event ListChangedEventHandler DataChanged
        {
            add
            {
                for (; ; )
                {
                    ListChangedEventHandler l = _DataChanged;

                    ListChangedEventHandler l2 = (ListChangedEventHandler)Delegate.Combine(l, value);

                    if (System.Threading.Interlocked.CompareExchange(ref _DataChanged, l2, l) == l)
                        return;
                }
            }

            remove
            {
                for (; ; )
                {
                    ListChangedEventHandler l = _DataChanged;

                    ListChangedEventHandler l2 = (ListChangedEventHandler)Delegate.Remove(l, value);

                    if (System.Threading.Interlocked.CompareExchange(ref _DataChanged, l2, l) == l)
                        return;
                }
            }
        }

        /// <summary>
        /// The cache is cleared before handlers run, so a handler that reads Count or an index sees
        /// the rebuilt rows.
        /// </summary>
        void OnDataChanged(ListChangedEventArgs args)
        {
            m_currentRows = null;
            if (_DataChanged != null)
                _DataChanged(this, args);
        }

        #region Implementation of IDataProvider
        IEnumerator IEnumerable.GetEnumerator()
        {
            return CurrentRows.GetEnumerator();
        }

        // Rows keeps a deleted row until its deletion is accepted, and its values can't be read.
        DataRow[] CurrentRows
        {
            // Rebuilt once per change and needs m_dataTable set. Added and Modified rows are kept.
            // For example, with Rows holding A, B (Deleted) and C, the array is A, C, Count is 2
            // and index 1 gives C.
            get { return m_currentRows ?? (m_currentRows = m_dataTable.Rows.Cast<DataRow>().Where(row => row.RowState != DataRowState.Deleted).ToArray()); }
        }

        sealed class ColumnPropertyDescriptor : TypedPropertyDescriptor, IDataBoundPropertyDescriptor
        {
            DataColumn m_col;
            int m_colIndex;
            bool m_primaryKey;

            /// <summary>
            /// The index is the column's position in Columns when created. GetValue reads by that
            /// position, so the descriptors are only valid while the column order is unchanged.
            /// </summary>
            public ColumnPropertyDescriptor(DataColumn col, int index, bool isPrimaryKey) : base(col.ColumnName, col.DataType)
            {
                m_col = col;
                m_colIndex = index;
                m_primaryKey = isPrimaryKey;
            }

            /// <summary>
            /// Accepts a DataRow or DataRowView, and any other object, null included, gives null. A
            /// database null comes back as DBNull.Value rather than null.
            /// </summary>
            public override object GetValue(object obj)
            {
                DataRow row = obj as DataRow;

                if (row != null)
                    return row[m_colIndex];

                DataRowView rowView = obj as DataRowView;

                if (rowView != null)
                    return rowView[m_colIndex];

                return null;
            }
            
            public override bool IsReadOnly
            {
                get { return m_col.ReadOnly; }
            }

            /// <summary>
            /// Prefers the column Caption, and an empty caption falls back to the column name
            /// passed to the base constructor.
            /// </summary>
            public override string DisplayName
            {
                get
                {
                    if (m_col != null)
                    {
                        string caption = m_col.Caption;

                        if (!String.IsNullOrEmpty(caption))
                            return caption;
                    }

                    return base.DisplayName;
                }
            }

            bool IDataBoundPropertyDescriptor.IsPrimaryKey
            {
                get
                {
                    return m_primaryKey;
                }
            }

            bool IDataBoundPropertyDescriptor.AllowNull
            {
                get
                {
                    return m_col.AllowDBNull;
                }
            }

            object IDataBoundPropertyDescriptor.UnderlyingObject
            {
                get
                {
                    return m_col;
                }
            }
        }
                
        /// <summary>
        /// Builds a fresh descriptor per column in Columns order, flagged as a key when the column
        /// appears in PrimaryKey. A table without a key gives an empty array, so no column is
        /// flagged.
        /// </summary>
        ItemProperties IDataProvider.GetItemProperties()
        {
            DataColumnCollection cols = m_dataTable.Columns;

            IList<DataColumn> pkColumns = m_dataTable.PrimaryKey;
            
            int n = cols.Count;
            PropertyDescriptor[] dataColDescriptors = new PropertyDescriptor[n];

            for (int i = 0; i < n; i++)
                dataColDescriptors[i] = new ColumnPropertyDescriptor(cols[i], i, pkColumns.Contains(cols[i]));

            return new ItemProperties(dataColDescriptors);
        }

        object SysaVo.WinForms.Internal.IIndexableEnumerable.this[int index]
        {
            // Index must be within 0 to Count - 1; indexing follows Rows less the deleted rows, not
            // any sorted or filtered view.
            get { return CurrentRows[index]; }
        }

        /// <summary>
        /// Counts only rows not marked Deleted, matching the indexer and enumeration.
        /// </summary>
        int SysaVo.WinForms.Internal.IIndexableEnumerable.Count
        {
            get { return CurrentRows.Length; }
        }
        #endregion
    }
}
