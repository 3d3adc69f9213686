/*
 * Defines five generic comparison conditions: not equal, less than, less than or equal, greater
 * than, and greater than or equal. Each one pairs a data field with a typed value through the
 * TypedTreeFieldFilteringCondition base. Each condition's TreeProtected getter asks
 * OperationBuilder for a named operation for type T and casts the result to a boolean operand. A
 * new operation is requested on every read.
 */
using System.ComponentModel;
using System.Windows.Forms;

using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Expressions.Internal;


namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Class, containing editing tools for different DataColumns.
	/// </summary>
	public partial class ConditionEditorBase : UserControl, IFilteringConditionEditorFactory
	{
		/// <summary>
		/// Builds its tree from the "notEqual" operation; the parameterless constructor leaves the
		/// field and value to the base defaults.
		/// </summary>
		internal class NotEqualCondition<T> : TypedTreeFieldFilteringCondition<T>
		{
			public NotEqualCondition()
			{
			}
			public NotEqualCondition(DataField field, T value) : base(field, value)
			{
			}
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					// The cast throws InvalidCastException if the built operation is not an
					// IOperand<bool>.
					return (IOperand<bool>)OperationBuilder.BuildOperation(
						"notEqual", typeof(T));
				}
			}
		}
		/// <summary>
		/// Uses the "lessThan" operation for T.
		/// </summary>
		internal class LessThanCondition<T> : TypedTreeFieldFilteringCondition<T>
		{
			public LessThanCondition()
			{
			}
			public LessThanCondition(DataField field, T value) : base(field, value)
			{
			}
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					return (IOperand<bool>)OperationBuilder.BuildOperation(
						"lessThan", typeof(T));
				}
			}
		}
		/// <summary>
		/// Uses the "lessThanEqual" operation name.
		/// </summary>
		internal class LessThanOrEqualCondition<T> : TypedTreeFieldFilteringCondition<T>
		{
			public LessThanOrEqualCondition()
			{
			}
			public LessThanOrEqualCondition(DataField field, T value) : base(field, value)
			{
			}
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					return (IOperand<bool>)OperationBuilder.BuildOperation(
						"lessThanEqual", typeof(T));
				}
			}
		}
		/// <summary>
		/// Uses the "greaterThan" operation for T.
		/// </summary>
		internal class GreaterThanCondition<T> : TypedTreeFieldFilteringCondition<T>
		{
			public GreaterThanCondition()
			{
			}
			public GreaterThanCondition(DataField field, T value) : base(field, value)
			{
			}
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					return (IOperand<bool>)OperationBuilder.BuildOperation(
						"greaterThan", typeof(T));
				}
			}
		}
		/// <summary>
		/// Uses the "greaterThanEqual" operation name.
		/// </summary>
		internal class GreaterThanOrEqualCondition<T> : TypedTreeFieldFilteringCondition<T>
		{
			public GreaterThanOrEqualCondition()
			{
			}
			public GreaterThanOrEqualCondition(DataField field, T value) : base(field, value)
			{
			}
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					return (IOperand<bool>)OperationBuilder.BuildOperation(
						"greaterThanEqual", typeof(T));
				}
			}
		}
	}
}
