/*
 * Adapts a System.Data DataView to the grid's data provider interfaces, offering row access by
 * index, cell access by row and column, enumeration and column descriptors built from the view's
 * table. It subscribes to the view's ListChanged event and turns every change, of any kind, into a
 * Reset notification raised through DataChanged. Assigning a new view moves that subscription and
 * also raises Reset. Apart from the constructors and the DataView setter, every member
 * dereferences the view, so a view must be assigned before use.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Internal;
using System.ComponentModel;
using System.Data;

namespace SysaVo.WinForms.Data {
    public sealed class DataViewProvider : IRandomAccessDataProvider, IObservableDataProvider {
        DataView dataView;
        ListChangedEventHandler handler;
        ListChangedEventHandler dataChanged;

        public DataViewProvider() {
            // Created once so that WireUpDataView detaches and attaches this same delegate
            // instance.
            handler = new ListChangedEventHandler(OnDataViewChanged);
        }

        public DataViewProvider(DataView dataView)
            : this() {
            DataView = dataView;
        }

        /// <summary>
        /// Must run before the field is overwritten, because it detaches from the view still held
        /// there. Assigning the same view again detaches and then reattaches it, so the handler is
        /// never subscribed twice. A null view is only detached from.
        /// </summary>
        void WireUpDataView(DataView newDataView) {
            if (dataView != null)
                dataView.ListChanged -= handler;
            if (newDataView != null)
                newDataView.ListChanged += handler;
        }

        void OnDataViewChanged(object sender, ListChangedEventArgs e) {
            // The original change type and index are dropped, so listeners must rebuild everything
            // rather than update one row.
            OnDataChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public DataView DataView {
            get { return dataView; }
            set {
                WireUpDataView(value);
                dataView = value;
                OnDataChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        #region IDataProvider Members

        public event ListChangedEventHandler DataChanged {
            // Lock-free subscribe: combine with the current delegate and swap it in only if the
            // field is unchanged, retrying when another thread swapped it in between.
            add { ListChangedEventHandler oldHandler, newHandler, curHandler = dataChanged;
                do { oldHandler = curHandler; newHandler = (ListChangedEventHandler)Delegate.Combine(oldHandler, value);
                    curHandler = Interlocked.CompareExchange<ListChangedEventHandler>(ref dataChanged, newHandler, oldHandler);
                } while (curHandler != oldHandler);
            }
            remove { ListChangedEventHandler oldHandler, newHandler, curHandler = dataChanged;
                do { oldHandler = curHandler; newHandler = (ListChangedEventHandler)Delegate.Remove(oldHandler, value);
                    curHandler = Interlocked.CompareExchange<ListChangedEventHandler>(ref dataChanged, newHandler, oldHandler);
                } while (curHandler != oldHandler);
            }
        }

        void OnDataChanged(ListChangedEventArgs e) {
            if (dataChanged != null)
                dataChanged(this, e);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return dataView.GetEnumerator();
        }

        ItemProperties IDataProvider.GetItemProperties() {
            DataColumnCollection columns = dataView.Table.Columns;
            // PrimaryKey is an array, used here through IList only for Contains.
            IList<DataColumn> primaryKey = dataView.Table.PrimaryKey;
            int count = columns.Count;
            var itemDescriptors = new PropertyDescriptor[count];
            for (var i = 0; i < count; i++)
                itemDescriptors[i] = new ColumnPropertyDescriptor(columns[i], i, primaryKey.Contains(columns[i]));
            return new ItemProperties(itemDescriptors);
        }

        #endregion

        #region IRandomAccessDataProvider Members

        object IIndexableEnumerable.this[int index] {
            get { return dataView[index]; }
        }

        int IIndexableEnumerable.Count {
            get { return dataView.Count; }
        }

        /// <summary>
        /// The row index selects a DataRowView in the view's current sort and filter order, and the
        /// column index is the table column's ordinal.
        /// </summary>
        public object this[int rowIndex, int columnIndex] {
            get { return dataView[rowIndex][columnIndex]; }
        }
        #endregion

        private sealed class ColumnPropertyDescriptor : TypedPropertyDescriptor, IDataBoundPropertyDescriptor {
            DataColumn column;
            int index;
            bool isPrimaryKey;

            public ColumnPropertyDescriptor(DataColumn  column, int index, bool isPrimaryKey)
                : base(column.ColumnName, column.DataType) {
                this.column = column;
                this.index = index;
                this.isPrimaryKey = isPrimaryKey;
            }

            public override object GetValue(object component) {
                // The cast throws InvalidCastException for any component that is not a
                // DataRowView.
                var row = (DataRowView)component;
                return row[index];
            }

            public override bool IsReadOnly {
                get { return column.ReadOnly; }
            }

            bool IDataBoundPropertyDescriptor.IsPrimaryKey {
                get { return isPrimaryKey; }
            }

            bool IDataBoundPropertyDescriptor.AllowNull {
                get { return column.AllowDBNull; }
            }

            object IDataBoundPropertyDescriptor.UnderlyingObject {
                get { return column; }
            }
        }
    }
}
