/*
 * Binary comparison nodes over two TimeSpan operands, each yielding a bool for one data row.
 * GetTypedValue evaluates the left operand first, stores it, then evaluates the right one, so side
 * effects or exceptions of the left operand happen first. Equality uses TimeSpan.Equals and
 * ordering uses CompareTo, both on the tick count, so 90 minutes equals 1 hour 30 minutes
 * (54,000,000,000 ticks each) and negative spans sort below zero. OperationID maps each node to an
 * identifier in OperationBase.
 */
using System;

namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class TimeSpanEqual : BinaryOperation<bool, TimeSpan>
	{
		public TimeSpanEqual()
			: base()
		{

		}

		/// <summary>
		/// Compares a field against a fixed TimeSpan, both handed to the base constructor.
		/// </summary>
		public TimeSpanEqual(TimeSpanDataField field, TimeSpan value)
			: base(field, value)
		{

		}

		public TimeSpanEqual(IOperand<TimeSpan> leftHandOperand, IOperand<TimeSpan> rightHandOperand)
			: base(leftHandOperand, rightHandOperand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.Equal;
			}
		}

		public override bool GetTypedValue(object dataRow)
		{
			TimeSpan leftValue = this.LeftHandOperand.GetTypedValue(dataRow);
			return leftValue.Equals(this.RightHandOperand.GetTypedValue(dataRow));
		}
	}

	public sealed class TimeSpanNotEqual : BinaryOperation<bool, TimeSpan>
	{
		public TimeSpanNotEqual()
			: base()
		{

		}

		public TimeSpanNotEqual(TimeSpanDataField field, TimeSpan value)
			: base(field, value)
		{

		}

		public TimeSpanNotEqual(IOperand<TimeSpan> leftHandOperand, IOperand<TimeSpan> rightHandOperand)
			: base(leftHandOperand, rightHandOperand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.NotEqual;
			}
		}

		public override bool GetTypedValue(object dataRow)
		{
			TimeSpan leftValue = this.LeftHandOperand.GetTypedValue(dataRow);
			// Defined as the exact negation of TimeSpanEqual, so for any pair of values exactly
			// one of the two nodes returns true.
			return !leftValue.Equals(this.RightHandOperand.GetTypedValue(dataRow));
		}
	}

	public sealed class TimeSpanGreaterThan : BinaryOperation<bool, TimeSpan>
	{
		public TimeSpanGreaterThan()
			: base()
		{

		}

		public TimeSpanGreaterThan(TimeSpanDataField field, TimeSpan value)
			: base(field, value)
		{

		}

		public TimeSpanGreaterThan(IOperand<TimeSpan> leftHandOperand, IOperand<TimeSpan> rightHandOperand)
			: base(leftHandOperand, rightHandOperand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.GreaterThan;
			}
		}

		public override bool GetTypedValue(object dataRow)
		{
			TimeSpan leftValue = this.LeftHandOperand.GetTypedValue(dataRow);
			// CompareTo is positive only when the left span has more ticks; equal spans give 0 and
			// so false here.
			return leftValue.CompareTo(this.RightHandOperand.GetTypedValue(dataRow)) > 0;
		}
	}

	public sealed class TimeSpanLessThan : BinaryOperation<bool, TimeSpan>
	{
		public TimeSpanLessThan()
			: base()
		{

		}

		public TimeSpanLessThan(TimeSpanDataField field, TimeSpan value)
			: base(field, value)
		{

		}

		public TimeSpanLessThan(IOperand<TimeSpan> leftHandOperand, IOperand<TimeSpan> rightHandOperand)
			: base(leftHandOperand, rightHandOperand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.LessThan;
			}
		}

		public override bool GetTypedValue(object dataRow)
		{
			TimeSpan leftValue = this.LeftHandOperand.GetTypedValue(dataRow);
			// Negative spans count as smaller: minus one minute is less than zero, which is less
			// than one minute.
			return leftValue.CompareTo(this.RightHandOperand.GetTypedValue(dataRow)) < 0;
		}
	}

	public sealed class TimeSpanGreaterThanEqual : BinaryOperation<bool, TimeSpan>
	{
		public TimeSpanGreaterThanEqual()
			: base()
		{

		}

		public TimeSpanGreaterThanEqual(TimeSpanDataField field, TimeSpan value)
			: base(field, value)
		{

		}

		public TimeSpanGreaterThanEqual(IOperand<TimeSpan> leftHandOperand, IOperand<TimeSpan> rightHandOperand)
			: base(leftHandOperand, rightHandOperand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.GreaterThanEqual;
			}
		}

		public override bool GetTypedValue(object dataRow)
		{
			TimeSpan leftValue = this.LeftHandOperand.GetTypedValue(dataRow);
			// Equal spans pass, so this returns the inverse of TimeSpanLessThan for the same
			// operands.
			return leftValue.CompareTo(this.RightHandOperand.GetTypedValue(dataRow)) >= 0;
		}
	}

	public sealed class TimeSpanLessThanEqual : BinaryOperation<bool, TimeSpan>
	{
		public TimeSpanLessThanEqual()
			: base()
		{

		}

		public TimeSpanLessThanEqual(TimeSpanDataField field, TimeSpan value)
			: base(field, value)
		{

		}

		public TimeSpanLessThanEqual(IOperand<TimeSpan> leftHandOperand, IOperand<TimeSpan> rightHandOperand)
			: base(leftHandOperand, rightHandOperand)
		{
		}

		protected override string OperationID
		{
			get
			{
				return OperationBase.LessThanEqual;
			}
		}

		public override bool GetTypedValue(object dataRow)
		{
			TimeSpan leftValue = this.LeftHandOperand.GetTypedValue(dataRow);
			// Inverse of TimeSpanGreaterThan: true for equal spans or a left span with fewer
			// ticks.
			return leftValue.CompareTo(this.RightHandOperand.GetTypedValue(dataRow)) <= 0;
		}
	}
}
