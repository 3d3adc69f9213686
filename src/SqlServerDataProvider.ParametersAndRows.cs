/*
 * Turns expression-tree leaves and conditions into SQL Server query text and reads the query's
 * results into a cached row list. Literal values become uniquely named typed parameters (`@p0`,
 * `@p1`, …) gathered in a per-provider dictionary. Field leaves render as bracketed column paths
 * or aggregate expressions. Boolean conditions and boolean subtrees holding a "first" operand are
 * rewritten into comparisons before they are formatted. Count, the indexer and the enumerator
 * share `CachedValues`, which the first load fills by draining `Reader` once. Grouped rows become
 * `NodeRow` objects, each with its own command built from the select parameters present at load
 * time, so formatting must finish before rows are read.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
    /// <summary>
    /// SQL Server(Microsoft SQL Server 7.0 or later)のデータベースにアクセスするデータプロバイダを実装します。このクラスは継承できません。
    /// </summary>
    public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>, IRandomAccessDataProvider, IDataProvider, IIndexableEnumerable, IEnumerable
    {
        #region private query methods

        /// <summary>
        /// 指定された葉ノードを文字列化します。
        /// </summary>
        /// <param name="leaf">文字列化する葉ノードを指定します。</param>
        /// <returns>文字列化した葉ノードを表す文字列を返します。</returns>
        public string Format(ILeafOperand leaf)
        {
            // The parent is captured here because a temporary comparison node is built around the
            // leaf below, and it is reassigned afterwards so the leaf ends up with the same
            // `Parent` it had before.
            IOperand parentCache = leaf.Parent;
            // A leaf that is not a boolean operand casts to null, and `ContainsFirstOperand`
            // returns false for null, so only boolean trees reach the rewrite. Those trees are
            // formatted as `leaf = true`.
            if (this.ContainsFirstOperand(leaf as IOperand<bool>))
            {
                string formatted = Format((OperationBase)new BooleanEqual((IOperand<bool>)leaf, (IOperand<bool>)(BooleanLeaf)true));
                leaf.Parent = parentCache;
                return formatted;
            }

            DataField field = leaf.DataField;
            // A leaf without a data field is a literal. It is sent as a parameter, so the returned
            // text is a reference such as `@p4` rather than the value itself.
            if (field == null)
                return this.AddSelectParameter(leaf.Value, this.GetOperandType((IOperand)leaf));

            // In aggregated queries only plain grouping fields may appear bare. Any other field is
            // wrapped by `FormatAggregate`.
            if (this.UseAggregationFunction && !this.GroupingFieldsWithoutExpression.Contains(field))
                return this.FormatAggregate(field);

            return string.Format("[{0}]", field.DataPath);
        }

        /// <summary>
        /// 指定された葉ノードが持つ値の型を取得します。
        /// </summary>
        /// <param name="leaf">型を取得する葉ノードを指定します。</param>
        /// <returns>指定された葉ノードが持つ値の型を返します。</returns>
        private Type GetOperandType(IOperand leaf)
        {
            // Finds the `IOperand<>` interface by its generic name and returns its single type
            // argument, so a leaf implementing `IOperand<double>` yields `typeof(double)`. The
            // leaf must implement that interface, or `GetInterface` yields no interface to read.
            return leaf.GetType().GetInterface(typeof(IOperand<>).Name).GetGenericArguments()[0];
        }

        /// <summary>
        /// 指定されたフィールドの、null でない最初の値を取得するサブクエリを文字列化します。
        /// </summary>
        /// <param name="leaf">値を取得するフィールドを持つノードを指定します。</param>
        /// <returns>サブクエリの文字列表記を返します。</returns>
        private string BuildFirstValueQuery(DataFieldBase leaf)
        {
            DataField field = leaf.Field;
            // Builds a subquery that picks the first non-null value of the field. Rows are ordered
            // by the resolved grouping fields, and the provider's own select command is wrapped as
            // the derived table `tbl`.
            string fieldString = string.Format("[{0}]", field.DataPath);
            string orderByString = JoinWithComma<DataField>(this.GroupingFields, new DataFieldList<DataField>(this.ResolveFieldExpression));
            string whereString = this.ItemFilteringString;

            // A non-empty filter string is extended with " and ", so it must already carry its own
            // `where` keyword. With no filter, the result is simply `where [path] is not null`.
            if (whereString.Length != 0)
                whereString += " and ";
            else
                whereString = "where ";

            return string.Format("(select top (1) {0} from ({1}) as tbl {2} {0} is not null order by {3})",
                fieldString, this.DataSource.SelectCommand.CommandText, whereString, orderByString);
        }

        /// <summary>
        /// 葉ノードが持つ値を、新たに生成したパラメータの名前に置き換えます。
        /// </summary>
        /// <param name="factor">葉ノードが持つ値を指定します。</param>
        /// <param name="parameterType">葉ノードの基となった型を指定します。</param>
        /// <returns>生成したパラメータを参照する文字列を返します。</returns>
        private string AddSelectParameter(object factor, Type parameterType)
        {
            IDbDataParameter parameter = this.CreateTypedParameter(factor, parameterType);
            // Registering the parameter under its name keeps it available for `CreateRecord`,
            // which copies every entry into each group's command.
            this.SelectParameters.Add(parameter.ParameterName, parameter);

            return "@" + parameter.ParameterName;
        }

        /// <summary>
        /// 指定された値と型から、SQLパラメータを生成します。
        /// </summary>
        private IDbDataParameter CreateTypedParameter(object Value, Type type)
        {
            // Only `DateTime`, `Double`, `String` and `Boolean` get specific database types. Every
            // other type, `TimeSpan` included, is sent as `DbType.Object`.
            DbType parameterType = DbType.Object;
            object formatted = Value;
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.DateTime:
                    parameterType = DbType.DateTime;
                    break;

                case TypeCode.Double:
                    parameterType = DbType.Double;
                    break;

                case TypeCode.String:
                    parameterType = DbType.String;
                    break;

                case TypeCode.Boolean:
                    parameterType = DbType.Boolean;
                    break;

                default:
                    if (type == typeof(TimeSpan) && Value != null)
                    {
                        TimeSpan value = (TimeSpan)Value;
                        // Spans whose tick count reaches this limit raise `OverflowException`.
                        // Shorter spans, negative ones included, are sent as their `ToString` text
                        // instead of as a `TimeSpan`.
                        if (value.Ticks >= 864000000000) throw new OverflowException(Resources.TimeSpanOverFlow);
                        formatted = value.ToString();
                    }
                    break;
            }

            IDbDataParameter parameter = this.CreateUniqueParameter();
            // A null value is stored as `DBNull.Value`, so a missing literal reaches SQL as NULL.
            parameter.Value = formatted ?? DBNull.Value;
            parameter.DbType = parameterType;

            return parameter;
        }

        /// <summary>
        /// 一意な名前を持つSQLパラメータを生成します。
        /// </summary>
        /// <returns>生成されたSQLパラメータを返します。</returns>
        private IDbDataParameter CreateUniqueParameter()
        {
            IDataParameterCollection currentParameters = this.DataSource.SelectCommand.Parameters;
            IDbDataParameter parameter = this.DataSource.SelectCommand.CreateParameter();
            string name = null;

            do
            {
                // The counter only moves forward and skips names already used by the command or by
                // this provider. If `p0` and `p1` are taken with the counter at 0, the loop tries
                // p0, p1, then p2, returns `p2`, and leaves the counter at 3.
                name = "p" + this.parameterCounter++;
            }
            while (currentParameters.Contains(name) || this.SelectParameters.ContainsKey(name));

            parameter.ParameterName = name;
            return parameter;
        }

        /// <summary>
        /// このプロバイダを通して、連番のSQLパラメータを管理するコレクションを取得します。
        /// </summary>
        private Dictionary<string, IDbDataParameter> SelectParameters
        {
            get
            {
                // The dictionary is created on first use, so it is never null when read through
                // this property.
                if (this.fieldParameterNames == null)
                    this.fieldParameterNames = new Dictionary<string, IDbDataParameter>();

                return this.fieldParameterNames;
            }
        }

        /// <summary>
        /// 指定されたノードまたはその子孫に、ID が "first" のノードが含まれているかどうかを返します。
        /// </summary>
        /// <param name="leaf">確認するノードを指定します。</param>
        /// <returns>含まれている場合は true、それ以外の場合は false を返します。</returns>
        private bool ContainsFirstOperand(IOperand leaf)
        {
            if (leaf == null) return false;
            // A node with ID "Leaf" ends the search along its branch. Other nodes are searched
            // depth-first through their children, and the first match returns true.
            if (leaf.ID == "Leaf") return false;
            if (leaf.ID == "first") return true;

            IOperand[] operands = leaf.Children;
            for (int index = 0; index < operands.Length; ++index)
            {
                if (this.ContainsFirstOperand(operands[index])) return true;
            }

            return false;
        }

        #endregion
        #region non-public implement methods

        /// <summary>
        /// データベースが持つアイテムの数を取得します。
        /// </summary>
        int IIndexableEnumerable.Count
        {
            get
            {
                // Reading the count forces the full load, so every row is fetched from the
                // database before the number is known.
                this.LoadRows();
                return this.CachedValues.Count;
            }
        }

        /// <summary>
        /// 指定された位置のアイテムを取得します。
        /// </summary>
        object IIndexableEnumerable.this[int index]
        {
            get { return this[index]; }
        }

        /// <summary>
        /// 指定された位置にあるレコードを読み込みます。
        /// </summary>
        /// <param name="index">位置を指定します。</param>
        /// <returns>指定された位置にあるレコードを返します。</returns>
        private object this[int index]
        {
            get
            {
                this.LoadRows();
                // An index outside the loaded rows throws from the underlying list.
                return this.CachedValues[index];
            }
        }

        /// <summary>
        /// 全てのアイテムを読み込みます。
        /// </summary>
        private void LoadRows()
        {
            // A non-null cache marks the load as done. The reader is read once and closed at the
            // end, so later calls must be served from the cache.
            if (this.CachedValues != null) return;

            this.InitializeCounter();
            this.CachedValues = new List<object>();

            int fieldCount = this.Reader.FieldCount;
            bool isGrouped = this.GroupingFieldsSnapshot != null;

            while (this.Reader.Read())
            {
                object[] button = new object[fieldCount];
                this.Reader.GetValues(button);

                // Grouped queries must return a `ROW_COUNT` column holding an int, which becomes
                // the group's item count. Ungrouped rows are wrapped directly with the provider's
                // properties.
                if (isGrouped)
                    this.CachedValues.Add(this.CreateRecord(button, (int)this.Reader["ROW_COUNT"]));
                else
                    this.CachedValues.Add(new GroupRow(button, this.Properties));
            }

            this.Reader.Close();
        }

        /// <summary>
        /// 読み込んだレコードを使用して、グループのレコードを生成します。
        /// </summary>
        /// <param name="dimItem">レコードを指定します。</param>
        /// <param name="itemCount">グループに含まれるレコードの件数を指定します。</param>
        /// <returns>グループのレコードを返します。</returns>
        private NodeRow CreateRecord(object[] dimItem, int itemCount)
        {
            IDbCommand command = this.DataSource.SelectCommand;
            IDbConnection connection = command.Connection;
            // Each group gets its own command on the select command's connection. That lets the
            // group's detail query run later with its own parameter values.
            IDbCommand functionCommand = connection.CreateCommand();
            IDbDataParameter parameter;

            // コマンドパラメータの複製
            foreach (IDbDataParameter actualDimParameter in this.SelectParameters.Values)
            {
                parameter = functionCommand.CreateParameter();
                parameter.DbType = actualDimParameter.DbType;
                parameter.ParameterName = actualDimParameter.ParameterName;
                parameter.Value = actualDimParameter.Value;
                functionCommand.Parameters.Add(parameter);
            }

            functionCommand.CommandText = this.commandText;
            Dictionary<DataField, IDbDataParameter> actualFunctionParameters = new Dictionary<DataField, IDbDataParameter>();
            // Values for named fields sit in the trailing columns of the row. With 7 columns and 2
            // named fields, reading starts at index 5 and advances once for each grouping field
            // found among them.
            int valueIndex = dimItem.Length - this.fieldsByName.Count;

            // グループ化フィールドごとのパラメータの生成
            for (int i = 0; i < this.GroupingFieldsSnapshot.Count; ++i)
            {
                DataField field = this.GroupingFieldsSnapshot[i];
                // `parameterList` must hold one placeholder per grouping field, in the same order.
                // Each placeholder supplies the name and database type that `commandText` refers
                // to. `CreateTypedParameter` only supplies a fresh parameter object here, and it
                // still advances the name counter.
                IDbDataParameter dummy = this.parameterList[i];
                parameter = this.CreateTypedParameter(null, field.Type);
                parameter.ParameterName = dummy.ParameterName;
                parameter.DbType = dummy.DbType;

                // Fields absent from the named set are computed from the row by the field itself
                // instead of being read from a trailing column.
                if (this.fieldsByName.ContainsValue(field))
                    parameter.Value = dimItem[valueIndex++];
                else
                    parameter.Value = field.GetValue(dimItem);

                functionCommand.Parameters.Add(parameter);
                actualFunctionParameters.Add(field, parameter);
            }

            return new NodeRow(this.Properties, dimItem, itemCount,
                this.GroupingFieldsSnapshot, actualFunctionParameters, this.AllFields, functionCommand);
        }

        /// <summary>
        /// データベースのアイテムを順次処理するために、列挙子を取得します。
        /// </summary>
        /// <returns>指定されたデータベースの列挙子を返します。</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Once rows are cached, enumeration reuses them. Otherwise grouped and ungrouped
            // queries stream through different enumerators without filling the cache.
            if (this.CachedValues != null) return this.CachedValues.GetEnumerator();
            if (this.GroupingFieldsSnapshot == null) return this.CreateValueEnumerator();
            return this.CreateFieldEnumerator();
        }

        #endregion
        #region overriden method

        /// <summary>
        /// 指定された条件式を文字列化します。
        /// </summary>
        /// <typeparam name="T">文字列化する条件式の値の型を指定します。</typeparam>
        /// <param name="condition">文字列化する条件式を指定します。</param>
        /// <returns>条件式を文字列化したものを返します。</returns>
        public string Format<T>(Condition<T> condition)
            where T : IComparable
        {
            BooleanCondition booleanCondition = condition as BooleanCondition;
            // Only boolean conditions need rewriting. Any other condition is formatted as an
            // ordinary operation.
            if (booleanCondition == null)
                return Format((OperationBase)condition);

            IOperand<bool> childTrue = booleanCondition.TrueExpression;
            IOperand<bool> childFalse = booleanCondition.FalseExpression;

            // The boolean branches are converted into numeric ones, and the result is tested as
            // `condition = 1`, so the boolean choice is expressed through a numeric comparison.
            NumericCondition middle = new NumericCondition()
            {
                TestCondition = booleanCondition.TestCondition,
                TrueExpression = GetNumericCondition(booleanCondition.TrueExpression),
                FalseExpression = GetNumericCondition(booleanCondition.FalseExpression)
            };

            string excuted = Format(
                (OperationBase)new NumericEqual((IOperand<double>)middle, (IOperand<double>)(NumericLeaf)1d));

            // The branches captured before the rewrite are reassigned so the original condition
            // holds them again after formatting.
            booleanCondition.TrueExpression = childTrue;
            booleanCondition.FalseExpression = childFalse;

            return excuted;
        }

        #endregion

        private void FormatEditingValue(EditingDetail detail)
        {
            // A null raw value becomes `DBNull.Value`, and any other value passes through
            // unchanged.
            detail.FormattedValue = detail.RawValue ?? DBNull.Value;
        }
    }
}
