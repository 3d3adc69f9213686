/*
 * Builds SQL Server text fragments for filter and arithmetic operations, and runs single-row
 * delete and update and row-by-row insert through the data source's configured commands. Each
 * format getter returns a composite-format string with {0} and {1} placeholders for operands, and
 * comparison and pattern formats also append GetCollationClause for the operation. Delete, Update
 * and Insert first clear CachedValues, then fill command parameters from editing details through
 * BindParameters and open the command's connection if it is not open. Errors during execution are
 * caught and reported through the return value, while the multirow variants throw
 * InvalidOperationException.
 */
using System;
using System.Collections;
using System.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using System.Collections.Generic;
using System.ComponentModel;

namespace SysaVo.WinForms.Data
{
	public sealed partial class SqlServerDataProvider : IQueryableDataProvider, IUpdateableDataProvider, IFormatter<string>, IRandomAccessDataProvider
	{
		#region Operation Formatting
		/// <summary>
		/// The SQL '+' joins the operand to a trailing '%', so an operand of 'ab' matches any text
		/// beginning with ab.
		/// </summary>
		private string GetStartsWithFormat(OperationBase operation)
		{
			return "{0} like {1}+'%' " + GetCollationClause(operation);
		}

		/// <summary>
		/// Wildcards on both sides of the operand match it anywhere in the text.
		/// </summary>
		private string GetContainsFormat(OperationBase operation)
		{
			return "{0} like '%'+{1}+'%' " + GetCollationClause(operation);
		}

		private static string GetNotFormat(OperationBase operation)
		{
			return "not {0}";
		}

		private static string GetOrFormat(OperationBase operation)
		{
			return "{0} or {1}";
		}

		private static string GetAndFormat(OperationBase operation)
		{
			return "{0} and {1}";
		}

		private string GetIsNotNullFormat(OperationBase operation)
		{
			return "{0} is not null " + GetCollationClause(operation);
		}

		private string GetIsNullFormat(OperationBase operation)
		{
			return "{0} is null " + GetCollationClause(operation);
		}

		private string GetGreaterThanOrEqualFormat(OperationBase operation)
		{
			return "{0} >= {1} " + GetCollationClause(operation);
		}

		private string GetGreaterThanFormat(OperationBase operation)
		{
			return "{0} > {1} " + GetCollationClause(operation);
		}

		private string GetLessThanOrEqualFormat(OperationBase operation)
		{
			return "{0} <= {1} " + GetCollationClause(operation);
		}

		private string GetLessThanFormat(OperationBase operation)
		{
			return "{0} < {1} " + GetCollationClause(operation);
		}

		private string GetNullSafeNotEqualFormat(OperationBase operation)
		{
			// True when exactly one side is null or both are non-null and differ, so a null
			// compared with a value counts as not equal instead of unknown.
			return "(({0} is null and {1} is not null) or ({0} is not null and {1} is null) or {0} <> {1}  " + GetCollationClause(operation) + ")";
		}

		private string GetNullSafeEqualFormat(OperationBase operation)
		{
			// Two nulls compare as equal here, where a plain SQL '=' would yield unknown.
			return "({0} is null and {1} is null) or({0} is not null and {1} is not null and {0} = {1} " + GetCollationClause(operation) + ")";
		}

		private static string GetMultiplyFormat(OperationBase operation)
		{
			return "{0} * {1}";
		}

		private static string GetDivideFormat(OperationBase operation)
		{
			return "{0} / {1}";
		}

		private static string GetSubtractFormat(OperationBase operation)
		{
			return "{0} - {1}";
		}

		private static string GetAddFormat(OperationBase operation)
		{
			return "{0} + {1}";
		}
		#endregion

		#region Methods
		#region Private
		/// <summary>
		/// The cast throws InvalidCastException for any descriptor that is not a ColumnDescriptor.
		/// </summary>
		private static string GetColumnName(PropertyDescriptor descriptor)
		{
			SqlServerDataProvider.ColumnDescriptor column = (SqlServerDataProvider.ColumnDescriptor)descriptor;
			return column.Name;
		}

		/// <summary>
		/// Sets each command parameter from the detail whose key matches the parameter's
		/// SourceColumn, sending DBNull.Value for a null value.
		/// </summary>
		private void BindParameters(IDataParameterCollection parameters, EditingDetailsCollection details, bool nullWhenMissing)
		{
			IEnumerator enumerator = default(IEnumerator);
			IDbDataParameter idbDataParameter = default(IDbDataParameter);
			object value = default(object);
			EditingDetail editingDetail = default(EditingDetail);

			IDisposable disposable = default(IDisposable);
			try
			{
				enumerator = parameters.GetEnumerator();
				while (enumerator.MoveNext())
				{
					idbDataParameter = (IDbDataParameter)enumerator.Current;
					// A null result means the collection holds no detail for this column.
					editingDetail = details[idbDataParameter.SourceColumn];

					if ((editingDetail != null))
					{
						value = editingDetail.FormattedValue;
					}
					else
					{
						// With nullWhenMissing false, a parameter without a matching detail keeps
						// whatever value it already had.
						if (!nullWhenMissing)
							continue;
						value = null;
					}

					(idbDataParameter.Value) = (value == null) ? DBNull.Value : value;
				}

			}
			finally
			{
				disposable = enumerator as IDisposable;
				if ((disposable != null))
					disposable.Dispose();
			}
		}
		#endregion

		#region Updateable Data Provider Overrides
		/// <summary>
		/// Returns true only when the delete affected at least one row and was committed.
		/// </summary>
		bool IUpdateableDataProvider.Delete(EditingDetailsCollection details)
		{
			// The rows read before the change are read again on the next read.
			CachedValues = null;
			IDbTransaction idbTransaction = default(IDbTransaction);

			bool flag = false;
			IDbCommand del = this.DataSource.DeleteCommand;
			this.BindParameters(del.Parameters, details, true);

			try
			{
				IDbConnection idbConnection = del.Connection;
				if (idbConnection.State != ConnectionState.Open)
				{
					idbConnection.Open();
				}

				// The transaction is committed only if the statement affected at least one row;
				// otherwise it is rolled back. Any exception is reported as false, after the
				// transaction is rolled back.
				idbTransaction = idbConnection.BeginTransaction(IsolationLevel.RepeatableRead);
				del.Transaction = idbTransaction;
				int affected = del.ExecuteNonQuery();
				flag = affected > 0;

				if ((!flag))
				{
					idbTransaction.Rollback();
				}
				else
				{
					idbTransaction.Commit();
				}
			}
			catch
			{
				flag = false;
			}
			finally
			{
				if (idbTransaction != null)
					idbTransaction.Dispose();
			}

			return flag;
		}

		/// <summary>
		/// Always throws, which matches DeleteSupport never reporting MultiRow.
		/// </summary>
		int IUpdateableDataProvider.DeleteMultiple(IOperand<bool> condition)
		{
			throw new InvalidOperationException("Multirow delete operations are not supported by this data source.");
		}

		bool IUpdateableDataProvider.Update(EditingDetailsCollection originalDetails, EditingDetailsCollection newDetails)
		{
			// The rows read before the change are read again on the next read.
			CachedValues = null;
			bool flag = false;
			IDbCommand update = this.DataSource.UpdateCommand;
			IDataParameterCollection parameter = update.Parameters;

			// The order matters: the first call gives every parameter a value from the original
			// row or DBNull, and the second overwrites only the columns present in newDetails. A
			// parameter for a column that was not edited therefore keeps its original value.
			this.BindParameters(parameter, originalDetails, true);
			this.BindParameters(parameter, newDetails, false);
			flag = false;

			try
			{
				if (update.Connection.State != ConnectionState.Open)
				{
					update.Connection.Open();
				}

				int affected = update.ExecuteNonQuery();
				// Exactly one row must change; zero or two affected rows both yield false.
				flag = (affected == 1);
			}
			catch
			{
				flag = false;
			}
			return flag;
		}

		int IUpdateableDataProvider.UpdateMultiple(IOperand<bool> condition, EditingDetailsCollection details)
		{
			throw new InvalidOperationException("Multirow update operations are not supported by this data source.");
		}

		/// <summary>
		/// Hands each detail to FormatEditingValue in collection order, disposing the enumerator
		/// even if formatting throws.
		/// </summary>
		void IUpdateableDataProvider.Format(EditingDetailsCollection details)
		{
			IEnumerator<EditingDetail> enumerator = details.GetEnumerator();

			try
			{

				while (enumerator.MoveNext())
				{
					EditingDetail detail = enumerator.Current;
					this.FormatEditingValue(detail);
				}
			}
			finally
			{
				if ((enumerator != null))
				{
					enumerator.Dispose();
				}
			}
		}

		/// <summary>
		/// Each row runs in its own Serializable transaction, so rows are committed independently
		/// rather than as one batch.
		/// </summary>
		int IUpdateableDataProvider.Insert(EditingDetailsCollection[] rows)
		{
			// The rows read before the change are read again on the next read.
			CachedValues = null;
			IDbTransaction idbTransaction = default(IDbTransaction);

			IDbCommand insert = this.DataSource.InsertCommand;
			IDataParameterCollection parameter = insert.Parameters;
			int insertedCount = 0;
			IDbConnection idbConnection = insert.Connection;

			try
			{
				EditingDetailsCollection[] edtArr = rows;
				int index = 0;

				// An empty array returns 0 without opening the connection.
				while (index < edtArr.Length)
				{
					EditingDetailsCollection details = edtArr[index];
					this.BindParameters(parameter, details, true);

					if (idbConnection.State != ConnectionState.Open)
					{
						idbConnection.Open();
					}

					idbTransaction = idbConnection.BeginTransaction(IsolationLevel.Serializable);
					insert.Transaction = idbTransaction;
					int affected = insert.ExecuteNonQuery();

					// For three rows where the second affects no rows, that row is rolled back and
					// the loop goes on, returning 2.
					if ((affected <= 0))
					{
						idbTransaction.Rollback();
					}
					else
					{
						idbTransaction.Commit();
						insertedCount++;
					}

					idbTransaction.Dispose();

					index++;
				}

			}
			catch
			{
				// The row that failed is rolled back; the rows before it stay inserted.
				if (idbTransaction != null)
					idbTransaction.Dispose();
			}

			// After an exception the loop stops, so this counts only rows committed before the
			// failure.
			return insertedCount;
		}

		/// <summary>
		/// Performs no checks, so every collection passes validation.
		/// </summary>
		void IUpdateableDataProvider.Validate(EditingDetailsCollection details)
		{
		}

		/// <summary>
		/// A missing command or empty command text reports None; otherwise MultiRow, since Insert
		/// takes an array of rows.
		/// </summary>
		DataEditingCapability IUpdateableDataProvider.InsertSupport
		{
			get
			{
				IDbCommand idbCommand = this.DataSource.InsertCommand;

				if ((idbCommand == null))
					return DataEditingCapability.None;

				if ((string.IsNullOrEmpty(idbCommand.CommandText)))
					return DataEditingCapability.None;

				return DataEditingCapability.MultiRow;
			}
		}

		/// <summary>
		/// Reports SingleRow because Update changes one row and UpdateMultiple throws.
		/// </summary>
		DataEditingCapability IUpdateableDataProvider.UpdateSupport
		{
			get
			{
				IDbCommand idbCommand = this.DataSource.UpdateCommand;

				if ((idbCommand == null))
					return DataEditingCapability.None;

				if ((string.IsNullOrEmpty(idbCommand.CommandText)))
					return DataEditingCapability.None;

				return DataEditingCapability.SingleRow;
			}
		}

		/// <summary>
		/// Reports SingleRow because Delete handles one row and DeleteMultiple throws.
		/// </summary>
		DataEditingCapability IUpdateableDataProvider.DeleteSupport
		{
			get
			{
				IDbCommand idbCommand = this.DataSource.DeleteCommand;

				if ((idbCommand == null))
					return DataEditingCapability.None;

				if ((string.IsNullOrEmpty(idbCommand.CommandText)))
					return DataEditingCapability.None;

				return DataEditingCapability.SingleRow;
			}
		}
		#endregion

		#endregion
	}
}
