/*
 * Adapts a WinForms BindingManagerBase to the data-provider interfaces by exposing its item
 * properties, count, indexed access and enumeration. With a CurrencyManager, items are read
 * straight from its List, and its ListChanged events are re-raised as DataChanged. With any other
 * manager, items are reached by setting Position, which also moves that manager's current record
 * for every other control bound to it.
 */
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
    using System.Collections;
    using System.ComponentModel;

    using Internal;
    using SysaVo.WinForms.Internal;

    public class BindingManagerProvider :  IRandomAccessDataProvider, IObservableDataProvider
    {
        private BindingManagerBase _provider;
        public BindingManagerProvider(BindingManagerBase bindingManager)
        {
            _provider = bindingManager;

            var curMan = bindingManager as CurrencyManager;
            if (curMan != null)
                curMan.ListChanged += NotifyDataChanged;
        }

        ItemProperties IDataProvider.GetItemProperties()
        {
            var itemProps = _provider.GetItemProperties();

            // When no properties are reported but the current item has a non-object type code (for
            // example a list of strings), a single column named Field0 of that type is made.
            if (itemProps.Count == 0)
            {
                if (_provider.Count == 0 || _provider.Current == null)
                    return new ItemProperties(itemProps);
                var prt = _provider.Current.GetType();
                if (System.Type.GetTypeCode(prt) != System.TypeCode.Object)
                    return new ItemProperties(
                        new PropertyDescriptor[] { new TypedPropertyDescriptor("Field0", prt) });
            }
            return new ItemProperties(itemProps);
        }

        public event ListChangedEventHandler DataChanged;

        private void NotifyDataChanged(object sender, ListChangedEventArgs e)
        {
            if (DataChanged != null)
                DataChanged(sender, e);
        }

        object GetItem(int index)
        {
            var curManager = _provider as CurrencyManager;
            if (curManager != null)
                return curManager.List[index];

            // Reading by index moves the shared current record; a position below zero, such as on
            // an empty source, returns null.
            _provider.Position = index;
            if (_provider.Position >= 0)
                return _provider.Current;
            return null;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            var currencyManager = _provider as CurrencyManager;
            if (currencyManager != null)
            {
                foreach (var enumeratorCurrent in currencyManager.List)
                {
                    yield return enumeratorCurrent;
                }
            }
            else
            {
                _provider.Position = 0;
                // If Position did not land on zero, the source is treated as empty and nothing is
                // yielded.
                if (_provider.Position != 0)
                    yield break;
                for (int index = 0; index < _provider.Count; index++)
                {
                    yield return _provider.Current;
                    // Each pass yields Current, then advances, so enumeration leaves Position
                    // moved.
                    _provider.Position++;
                }
            }
        }

        object IIndexableEnumerable.this[int index] { get { return GetItem(index); } }
        int IIndexableEnumerable.Count { get { return _provider.Count; } }
    }
}
