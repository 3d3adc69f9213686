/*
 * Defines the double-valued operations of the expression model: six comparisons yielding bool,
 * four arithmetic operators, Floor, Ceiling, Round, Abs and two null tests. Each class pairs an
 * OperationID key with a GetTypedValue override that evaluates its operand or operands against the
 * same dataRow object and combines the results. An expression tree is therefore evaluated
 * recursively by calling GetTypedValue on its root. Comparisons and null tests also offer
 * constructors taking a NumericDataField, with a constant for the comparisons, while arithmetic
 * and rounding take only operands. All classes are sealed.
 */
using System;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class NumericEqual : BinaryOperation<bool, double>
	{
		public NumericEqual()
		{
		}
		public NumericEqual(NumericDataField field, double value) : base(field, value)
		{
		}
		public NumericEqual(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return Equal;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// Plain double equality is exact, so 0.1 + 0.2 compared with 0.3 is false, and a NaN
			// operand is never equal to anything, itself included.
			return LeftHandOperand.GetTypedValue(dataRow) == RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class NumericNotEqual : BinaryOperation<bool, double>
	{
		public NumericNotEqual()
		{
		}
		public NumericNotEqual(NumericDataField field, double value) : base(field, value)
		{
		}
		public NumericNotEqual(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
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
			// A NaN on either side makes this true while NumericEqual returns false, so the two
			// classes stay exact complements.
			return ! (LeftHandOperand.GetTypedValue(dataRow) == RightHandOperand.GetTypedValue(dataRow));
		}
	}
	public sealed class NumericGreaterThan : BinaryOperation<bool, double>
	{
		public NumericGreaterThan()
		{
		}
		public NumericGreaterThan(NumericDataField field, double value) : base(field, value)
		{
		}
		public NumericGreaterThan(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return GreaterThan;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// Any NaN operand makes this and the other ordering comparisons false, so
			// NumericGreaterThan and NumericLessThanEqual can both be false for the same row.
			return LeftHandOperand.GetTypedValue(dataRow) > RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class NumericLessThan : BinaryOperation<bool, double>
	{
		public NumericLessThan()
		{
		}
		public NumericLessThan(NumericDataField field, double value) : base(field, value)
		{
		}
		public NumericLessThan(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return LessThan;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			return LeftHandOperand.GetTypedValue(dataRow) < RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class NumericGreaterThanEqual : BinaryOperation<bool, double>
	{
		public NumericGreaterThanEqual()
		{
		}
		public NumericGreaterThanEqual(NumericDataField field, double value) : base(field, value)
		{
		}
		public NumericGreaterThanEqual(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return GreaterThanEqual;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// The bound is inclusive: 5 and 5 give true here, where NumericGreaterThan returns
			// false.
			return LeftHandOperand.GetTypedValue(dataRow) >= RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class NumericLessThanEqual : BinaryOperation<bool, double>
	{
		public NumericLessThanEqual()
		{
		}
		public NumericLessThanEqual(NumericDataField field, double value) : base(field, value)
		{
		}
		public NumericLessThanEqual(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return LessThanEqual;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			return LeftHandOperand.GetTypedValue(dataRow) <= RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class Addition : BinaryOperation<double, double>
	{
		public Addition()
		{
		}
		public Addition(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Addition;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			// C# evaluates the left operand first, then the right, both against the same row; a
			// sum beyond the double range gives infinity rather than an exception.
			return LeftHandOperand.GetTypedValue(dataRow) + RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class Division : BinaryOperation<double, double>
	{
		public Division()
		{
		}
		public Division(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Division;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			// Double division never throws: 1 / 0 yields positive infinity and 0 / 0 yields NaN,
			// and those values flow on into any parent operation.
			return LeftHandOperand.GetTypedValue(dataRow) / RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class Subtraction : BinaryOperation<double, double>
	{
		public Subtraction()
		{
		}
		public Subtraction(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Subtraction;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			// Order matters: left 10 and right 3 give 7, while swapped operands give -7.
			return LeftHandOperand.GetTypedValue(dataRow) - RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class Multiplication : BinaryOperation<double, double>
	{
		public Multiplication()
		{
		}
		public Multiplication(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Multiplication;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			return LeftHandOperand.GetTypedValue(dataRow) * RightHandOperand.GetTypedValue(dataRow);
		}
	}
	public sealed class NumericIsNull : UnaryOperation<bool, double>
	{
		public NumericIsNull()
		{
		}
		public NumericIsNull(NumericDataField field) : base(field)
		{
		}
		public NumericIsNull(IOperand<double> operand) : base(operand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return IsNull;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// A double from GetTypedValue can never be null, so the test uses the untyped GetValue
			// result and depends on what GetValue returns for the row, not on a converted number.
			return Operand.GetValue(dataRow) == null;
		}
	}
	public sealed class NumericIsNotNull : UnaryOperation<bool, double>
	{
		public NumericIsNotNull()
		{
		}
		public NumericIsNotNull(NumericDataField field) : base(field)
		{
		}
		public NumericIsNotNull(IOperand<double> operand) : base(operand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return IsNotNull;
			}
		}
		public override bool GetTypedValue(object dataRow)
		{
			// Exact complement of NumericIsNull for the same operand and row.
			return ! (Operand.GetValue(dataRow) == null);
		}
	}
	public sealed class Floor : UnaryOperation<double, double>
	{
		public Floor()
		{
		}
		public Floor(IOperand<double> operand) : base(operand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Floor;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			// Rounds toward negative infinity: 2.7 gives 2 and -2.5 gives -3.
			return System.Math.Floor(Operand.GetTypedValue(dataRow));
		}
	}
	public sealed class Ceiling : UnaryOperation<double, double>
	{
		public Ceiling()
		{
		}
		public Ceiling(IOperand<double> operand) : base(operand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Ceiling;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			// Rounds toward positive infinity: 2.1 gives 3 and -2.5 gives -2.
			return System.Math.Ceiling(Operand.GetTypedValue(dataRow));
		}
	}
	/// <summary>
	/// Rounds the left value to the number of fractional digits given by the right operand.
	/// </summary>
	public sealed class Round : BinaryOperation<double, double>
	{
		public Round()
		{
		}
		public Round(IOperand<double> leftHandOperand, IOperand<double> rightHandOperand) : base(leftHandOperand, rightHandOperand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Round;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			// The digit count is cast to int, which truncates, so 1.9 means 1 digit; Math.Round
			// throws ArgumentOutOfRangeException below 0 or above 15 digits. Ties go to the even
			// neighbour, so 2.5 with 0 digits gives 2 and 3.5 gives 4.
			return System.Math.Round(LeftHandOperand.GetTypedValue(dataRow), (int)RightHandOperand.GetTypedValue(dataRow));
		}
	}
	public sealed class Abs : UnaryOperation<double, double>
	{
		public Abs()
		{
		}
		public Abs(IOperand<double> operand) : base(operand)
		{
		}
		protected override string OperationID
		{
			get
			{
				return OperationBase.Abs;
			}
		}
		public override double GetTypedValue(object dataRow)
		{
			// The absolute value of a double cannot overflow: -3.5 gives 3.5 and NaN stays NaN.
			return System.Math.Abs(Operand.GetTypedValue(dataRow));
		}
	}
}
