/*
 * Defines four boolean operations, And, Or, BooleanEqual and BooleanNotEqual, each combining two
 * boolean operands into one boolean. Every operation evaluates both of its operands against the
 * same data row passed to GetTypedValue. Each one also reports an operation identifier through
 * OperationID. And and Or use C#'s short-circuit operators. The two equality operations always
 * read both sides.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Logical AND; the right hand operand is evaluated only when the left one is true.
	/// </summary>
	public sealed class And : BinaryOperation<bool, bool>
	{
		public And()
		{
		}
		public And(IOperand<bool> leftHandOperand, IOperand<bool> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.And;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// Both operands read the same row, so a tree built from these nodes is evaluated once
			// for each row it filters.
			return LeftHandOperand.GetTypedValue(dataRow) && RightHandOperand.GetTypedValue(dataRow);
		}
	}
	/// <summary>
	/// Logical OR; the right hand operand is evaluated only when the left one is false.
	/// </summary>
	public sealed class Or : BinaryOperation<bool, bool>
	{
		public Or()
		{
		}
		public Or(IOperand<bool> leftHandOperand, IOperand<bool> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Or;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			return LeftHandOperand.GetTypedValue(dataRow) || RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class BooleanEqual : BinaryOperation<bool, bool>
	{
		public BooleanEqual()
		{
		}
		public BooleanEqual(IOperand<bool> leftHandOperand, IOperand<bool> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				// Equal and NotEqual are used without the OperationBase prefix that And and Or
				// use.
				return Equal;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// On booleans, == works as "both the same": true == true gives true, and false ==
			// false also gives true.
			return LeftHandOperand.GetTypedValue(dataRow) == RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class BooleanNotEqual : BinaryOperation<bool, bool>
	{
		public BooleanNotEqual()
		{
		}
		public BooleanNotEqual(IOperand<bool> leftHandOperand, IOperand<bool> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return NotEqual;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// On booleans, != works as exclusive or: true and false give true, while two equal
			// values give false.
			return LeftHandOperand.GetTypedValue(dataRow) != RightHandOperand.GetTypedValue(dataRow);
		}
	}
}
