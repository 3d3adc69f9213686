/*
 * Produces SQL Server text and commands for the provider. Literal values become SQL literals:
 * strings are quoted with apostrophes doubled, numbers use the invariant culture, booleans become
 * 1 or 0, and dates and times become quoted strings. Expression trees are formatted by looking up
 * a format string for each operation ID, filling it with the children's own formatted text and
 * wrapping the result in parentheses. Equality between boolean conditions is first rewritten as a
 * numeric comparison. Select commands are built from NewQuery and fresh copies of the provider's
 * parameters, and schema reads open and close the connection only when needed.
 */
namespace SysaVo.WinForms.Data
{
  using System;
  using System.Data;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Globalization;
  using System.Windows.Forms;
  using SysaVo.WinForms.Data.Expressions;
  using SysaVo.WinForms.Data.Internal;
  using SysaVo.WinForms.Internal;

  public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>, IRandomAccessDataProvider
  {
    #region IRandomAccessDataProvider Members

    public ItemProperties GetItemProperties()
    {
      // Runs NewQuery with the current parameters on the data source's select connection to read
      // the properties, then clears the grouping and sorting text before returning them.
      this.Properties = this.ReadItemProperties(CreateSelectCommand(this.DataSource.SelectCommand.Connection));
      
      GroupingText = null;
      SortingSql = null;
      
      return this.Properties;
    }
    
    #endregion
    
    private static string JoinWithComma<T>(IEnumerable<T> values, DataFieldList<T> getElement)
    {
      return JoinWithSeparator(values, ",", getElement);
    }
    
    /// <summary>
    /// Empty elements are skipped and add no separator, so "a", "" and "b" joined with "," give
    /// "a,b"; if no element has text, the result is an empty string.
    /// </summary>
    private static string JoinWithSeparator<T>(IEnumerable<T> values, string delimitator, DataFieldList<T> getElement)
    {
      StringBuilder sb = new StringBuilder();
      bool first = true;
      
      foreach (T value in values)
      {
        string element = getElement(value);
        
        if (element.Length > 0)
        {
          if (!first)
          {
            sb.Append(delimitator);
          }
          else
          {
            first = false;
          }
          
          sb.Append(element);
        }
      }
      
      return sb.ToString();
    }

    private bool IsValidAggregation(DataField.IAggregationMethod methodInfo)
    {
      if (methodInfo == null) return false;
      // A null method or one with no key is never valid.
      if (string.IsNullOrEmpty(methodInfo.Key)) return false;
      
      // Only the methods FormatAggregate writes are valid; "Last" is not among them.
      return methodInfo.Key == "First" || AggregateNames.ContainsKey(methodInfo.Key);
    }
    
    private IDbCommand CreateSelectCommand(IDbConnection connection)
    {
      // Parameters from SelectParameters are added before those of the data source's select
      // command; each is copied so the new command holds its own parameter objects.
      IDbCommand command = connection.CreateCommand();
      command.CommandText = this.NewQuery;
      
      foreach (IDbDataParameter selectParam in this.SelectParameters.Values)
      {
        command.Parameters.Add(CreateParameterCopy(selectParam, command));
      }
      
      foreach (IDbDataParameter genericParam in this.DataSource.SelectCommand.Parameters)
      {
        command.Parameters.Add(CreateParameterCopy(genericParam, command));
      }

      return command;
    }

    private IDbDataParameter CreateParameterCopy(IDbDataParameter parameter, IDbCommand command)
    {
      // Only the name, value and DbType are carried over; other settings such as direction or size
      // keep the new parameter's defaults.
      IDbDataParameter result = command.CreateParameter();
      result.ParameterName = parameter.ParameterName;
      result.Value = parameter.Value;
      result.DbType = parameter.DbType;
      return result;
    }

    internal static DataTable ReadSchemaTable(IDbCommand command)
    {
      IDbConnection connection = null;
      bool opened = false;
      
      DataTable table = null;
      
      try
      {
        connection = command.Connection;
        
        // The connection is opened only if it is not already open, and the finally block closes it
        // only in that case, leaving a caller's open connection as it was.
        if (connection.State != ConnectionState.Open)
        {
          connection.Open();
          opened = true;
        }
        
        // SchemaOnly with KeyInfo returns column metadata, including key columns, without reading
        // rows.
        IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo);
        
        table = reader.GetSchemaTable();
        
        reader.Close();
      }
      catch
      {
      }
      finally
      {
        // Any failure is swallowed, and the method then returns null instead of a table.
        if (opened)
        {
          connection.Close();
        }
      }
      
      return table;
    }

    public static SqlServerDataProvider CreateFromDataSource(IDbDataAdapter adapter)
    {
      return new SqlServerDataProvider((IDbDataAdapter)adapter);
    }

    public string Format(string value)
    {
      if (value == null) throw new ArgumentNullException("value", Resources.CannotFormatNull);
      
      // "O'Brien" becomes 'O''Brien', so an embedded apostrophe cannot end the literal.
      return string.Format("{0}{1}{0}", "'", value.Replace("'", "''"));
    }
    public string Format(double? value)
    {
      if (value.HasValue)
      {
        string result = value.Value.ToString(CultureInfo.InvariantCulture);
        // A whole number such as 3.0 prints as "3" and gets ".0" only when FormattingGrouping is
        // set; 2.5 prints as "2.5" either way.
        if (value.Value.Equals((int)value.Value))
        {
          result += this.FormattingGrouping ? ".0" : string.Empty;
        }
        return result;
      }
      throw new ArgumentNullException("value", Resources.CannotFormatNull);
    }
    public string Format(DateTime? value)
    {
      if (value.HasValue) return this.Format(value.Value.ToString(CultureInfo.InvariantCulture));
      throw new ArgumentNullException("value", Resources.CannotFormatNull);
    }
    public string Format(TimeSpan? value)
    {
      if (value.HasValue)
      {
        TimeSpan timeSpan = value.Value;
        // 864000000000 ticks is exactly one day, so only spans shorter than a day are accepted and
        // are then written as a quoted string.
        if (timeSpan.Ticks >= 864000000000) throw new OverflowException(Resources.TimeSpanOverFlow);
        return this.Format(timeSpan.ToString());
      }
      throw new ArgumentNullException("value", Resources.CannotFormatNull);
    }
    public string Format(bool? value)
    {
      if (value.HasValue)
      {
        return value.Value == true ? "1" : "0";
      }
      throw new ArgumentNullException("value", Resources.CannotFormatNull);
    }
    public string Format(IOperand operand)
    {     
      // Data fields go to BuildFirstValueQuery; any other operand formats itself, with this
      // provider passed in as the formatter.
      DataFieldBase field = operand as DataFieldBase;
      
      if (field != null)
      {
        return BuildFirstValueQuery(field);
      }
      else
      {
        return operand.Format(this);
      }
    }
    private bool ContainsFirstOperand(IOperand<bool> operand)
    {
      if (operand == null) return false;
      
      IOperand parent = operand.Parent;
      BinaryOperation<bool, bool> condition;
      IOperand<bool> secondOperand;

      // True when the operand is the root, sits under not, and or or, is the first child of a
      // condition, or shares a binary boolean operation with a partner that is null or not a leaf.
      if (parent == null) return true;
      if (parent.ID == "not" || parent.ID == "and" || parent.ID == "or") return true;
      if (parent.ID == "condition" && parent.Children[0] == operand) return true;

      condition = parent as BinaryOperation<bool, bool>;
      
      if (condition == null) return false;
      
      if (condition.LeftHandOperand != operand)
      {
        secondOperand = condition.LeftHandOperand;
      }
      else
      {
        secondOperand = condition.RightHandOperand;
      }

      if (secondOperand == null) return true;

      return !(secondOperand is ILeafOperand);
    }
    public string Format(OperationBase operation)
    {
      BinaryOperation<bool, bool> equal = operation as BinaryOperation<bool, bool>;
      IOperand<bool> leftCondition = null;
      IOperand<bool> rightCondition = null;
      
      // Only equal and notEqual between boolean operands are rewritten; every other operation is
      // formatted as it is.
      if (equal != null && ((IOperand)equal).ID != "equal" && ((IOperand)equal).ID != "notEqual")
      {
        equal = null;
      }
      
      if (equal != null)
      {
        leftCondition = equal.LeftHandOperand;
        rightCondition = equal.RightHandOperand;
        bool leftIsLeaf = leftCondition is ILeafOperand;
        bool rightIsLeaf = rightCondition is ILeafOperand;
        
        // When both sides are leaves they are compared directly; otherwise a leaf side becomes
        // "leaf equals true" and both sides go through GetNumericCondition into a NumericEqual.
        if (!leftIsLeaf || !rightIsLeaf)
        {
          if (leftIsLeaf)
          {
            leftCondition = new BooleanEqual(leftCondition, (BooleanLeaf)true);
          }
          else if (rightIsLeaf)
          {
            rightCondition = new BooleanEqual(rightCondition, (BooleanLeaf)true);
          }
          
          operation = new NumericEqual((IOperand<double>)this.GetNumericCondition(leftCondition), (IOperand<double>)this.GetNumericCondition(rightCondition));
        }
      }
      
      string result = FormatOperation(operation);
      
      if (equal != null)
      {
        // Building the replacement operations can re-parent the original operands, so their Parent
        // links are pointed back at the original operation.
        equal.RightHandOperand.Parent = equal;
        equal.LeftHandOperand.Parent = equal;
      }
      
      return result;
    }

    private string FormatOperation(OperationBase operation)
    {
      OperationFormat delimitator;

      // An ID with no entry in OperationFormats throws instead of producing SQL.
      if (!this.OperationFormats.TryGetValue(((IOperand)operation).ID, out delimitator))
      {
        throw new Exception(string.Format("Operation ID '{0}' was not found", ((IOperand)operation).ID));
      }

      IOperand[] operands = operation.Children;
      
      string[] parameters = new string[operands.Length];
      
      for (int counter = 0; counter < operands.Length; counter++)
      {
        parameters[counter] = string.Format("{0}", operands[counter].Format(this));
      }

      // For example, a format of "{0} = {1}" with children formatted as "a" and "b" gives "(a =
      // b)".
      string result = string.Format(delimitator(operation), parameters);
      return string.Format("({0})", result);
    }
  }
}
