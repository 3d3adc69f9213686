/*
 * Lazily reads the provider's data reader, wrapping each row's values in a GroupRow, caching it
 * and yielding it, and closes the reader once no rows remain.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;

namespace SysaVo.WinForms.Data
{
    public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>, IRandomAccessDataProvider
    {
        #region Private Delegates

        private delegate string DataFieldList<T>(T value);

        private delegate string OperationFormat(OperationBase value);

        #endregion // Private Delegates

        #region IEnumerable Members

        /// <summary>
        /// As an iterator, none of this body runs until the caller first calls MoveNext.
        /// </summary>
        private IEnumerator CreateValueEnumerator()
        {
            CachedValues = null;
            InitializeCounter();
            CachedValues = new List<object>();
            int fieldCount = Reader.FieldCount;
            while (Reader.Read())
            {
                object[] values = new object[fieldCount];
                Reader.GetValues(values);
                GroupRow row = new GroupRow(values, Properties);
                CachedValues.Add(row);
                // The row is cached before it is yielded, so it is in the cache by the time the
                // caller sees it.
                yield return row;
            }
            // Reached only after Read returns false, when the caller has enumerated every row.
            Reader.Close();
        }

        #endregion // IEnumerable Members
    }
}
