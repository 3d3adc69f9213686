using System;
using System.Drawing.Design;
using System.Collections.Generic;

using SysaVo.WinForms;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data
{
	public abstract partial class DataField
	{
		public abstract partial class VariableSizeIntervalGrouping<TValue, TSize> : IntervalGrouping<TValue>, IPropertyManagerContainer where TValue: struct, IComparable<TValue>
		{
			private static class GroupStates
			{
				public const int Initial = 0, Active = 1, Reversed = 2, Finished = 3;
			}

			/// <summary>
			/// Tracks the four properties listed in propertyNames, with the Finished state passed
			/// in alongside them.
			/// </summary>
			private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[] { GroupStates.Finished });

			static VariableSizeIntervalGrouping()
			{
				propertyNames = new string[]{ "LowerGroupTitle","UpperGroupTitle","Intervals", "IntervalsReversed" };
			}

			protected VariableSizeIntervalGrouping()
			{
			}


			
			protected virtual void MatchOriginAndIntervalOrderWithSortDirection(SortDirection sortDirection)
			{
				// Reverses only when the stored order disagrees with the sort direction, so
				// repeated calls with the same direction leave the intervals unchanged.
				if (this.IntervalsReversed == false && sortDirection != SortDirection.Ascending ||
					this.IntervalsReversed == true && sortDirection == SortDirection.Ascending)
				{
					this.ReverseIntevals(sortDirection != SortDirection.Ascending);
				}
			}

			/// <summary>
			/// Values on the far side of the origin map to the open group keyed by MinValue or
			/// MaxValue; everything else goes into the interval chain.
			/// </summary>
			private IOperand<double> BuildLowerBoundExpression(SortDirection sortDirection)
			{
				NumericCondition expr = new NumericCondition();

				if (sortDirection == SortDirection.Ascending)
				{
					// Whether the origin itself belongs to the lower open group depends on which
					// end point is open.
					if (this.OpenEndPoint == EndPoint.Left)
					{
						// If field value is smaller than or equal to origin...
						expr.TestCondition = new NumericLessThanEqual(this.FieldOperandNumeric, this.OriginNumericOperand);
					}
					else
					{
						// If included end point is left, then test strictly.
						expr.TestCondition = new NumericLessThan(this.FieldOperandNumeric, this.OriginNumericOperand);
					}

					// Then return Open value
					expr.TrueExpression = new NumericLeaf { Value = ToNumeric(MinValue) };
				}
				else
				{
					if (this.OpenEndPoint == EndPoint.Left)
					{
						// If field value is greater than origin...
						expr.TestCondition = new NumericGreaterThan(this.FieldOperandNumeric, this.OriginNumericOperand);
					}
					else
					{
						// If included end point is left, then test less strictly.
						expr.TestCondition = new NumericGreaterThanEqual(this.FieldOperandNumeric, this.OriginNumericOperand);
					}

					// Then return Open value
					expr.TrueExpression = new NumericLeaf { Value = ToNumeric(MaxValue) };
				}

				// Otherwise, enter first interval and repeat until done
				expr.FalseExpression = this.BuildIntervalExpression(0, OriginNumericOperand, sortDirection);
				return expr;
			}


			/// <summary>
			/// Builds a nested condition chain one interval at a time; each level receives the
			/// running bound in operand and passes operand plus or minus the size on. Example:
			/// origin 10, sizes 5 and 3 ascending give tests against 15 then 18.
			/// </summary>
			private IOperand<double> BuildIntervalExpression(int interval, IOperand<double> operand, SortDirection sortDirection)
			{
				// Also the exit when the list is empty, so a value past the origin then falls
				// straight into the open group.
				if (interval == this.Intervals.Count)
				{
					// Past the last interval, return Open value
					if (sortDirection == SortDirection.Ascending)
						return new NumericLeaf { Value = ToNumeric(MaxValue) };
					return new NumericLeaf { Value = ToNumeric(MinValue) };
				}

				IntervalDefinition<TSize> ti = this.Intervals[interval];
				// Sizes become doubles here because the expression tree only works with doubles.
				double sz = ConvertSizeToDouble(ti.Size);

				if (sortDirection == SortDirection.Ascending)
				{
					// The left open end makes each interval include its top, so the top is
					// returned as its key; otherwise the top is excluded and the bottom is the
					// key.
					if (OpenEndPoint == EndPoint.Left)
					{
						NumericCondition expr = new NumericCondition();

						// Test if the value is less than or equal to the top of
						// current interval
						expr.TestCondition = new NumericLessThanEqual(this.FieldOperandNumeric, new Addition(operand, (NumericLeaf)sz));

						// Return top value.
						expr.TrueExpression = new Addition(operand, (NumericLeaf)sz);

						// continue testing next intervals.
						expr.FalseExpression = BuildIntervalExpression(interval + 1, new Addition(operand, (NumericLeaf)sz), sortDirection);
						return expr;
					}
					else
					{
						NumericCondition expr = new NumericCondition();

						// Test if the value is less than to the top of
						// current interval
						expr.TestCondition = new NumericLessThan(this.FieldOperandNumeric, new Addition(operand, (NumericLeaf)sz));

						// Return bottom value.
						expr.TrueExpression = operand;

						// continue testing next intervals.
						expr.FalseExpression = BuildIntervalExpression(interval + 1, new Addition(operand, (NumericLeaf)sz), sortDirection);
						return expr;
					}
				}
				else
				{
					// Descending walks downward from the origin by subtracting sizes, mirroring
					// the ascending branches with the comparisons flipped.
					if (OpenEndPoint == EndPoint.Left)
					{
						NumericCondition expr = new NumericCondition();

						// Test if the value is greater than the bottom of
						// current interval.
						expr.TestCondition = new NumericGreaterThan(this.FieldOperandNumeric, new Subtraction(operand, (NumericLeaf)sz));

						// Return top value.
						expr.TrueExpression = operand;

						// continue testing next intervals.
						expr.FalseExpression = BuildIntervalExpression(interval + 1, new Subtraction(operand, (NumericLeaf)sz), sortDirection);
						return expr;
					}
					else
					{
						NumericCondition expr = new NumericCondition();

						// Test if the value is greater than or equal to the
						// bottom of current interval.
						expr.TestCondition = new NumericGreaterThanEqual(this.FieldOperandNumeric, new Subtraction(operand, (NumericLeaf)sz));

						// Return bottom value.
						expr.TrueExpression = new Subtraction(operand, (NumericLeaf)sz);

						// continue testing next intervals.
						expr.FalseExpression = BuildIntervalExpression(interval + 1, new Subtraction(operand, (NumericLeaf)sz), sortDirection);
						return expr;
					}
				}
			}

			protected override IGroupingExpression GetGroupExpression(
				IEnumerable<DataField> dataFields, SortDirection sortDirection,
				out bool supported)
			{
				// Must run before any expression is built, because the chain reads Intervals in
				// their current order.
				MatchOriginAndIntervalOrderWithSortDirection(sortDirection);

				NumericCondition expr = new NumericCondition();
				expr.TestCondition = this.FieldIsNull;

				// With AssumeValue, a null field goes through the same bound chain as any other
				// value; otherwise nulls get their own group with a null key.
				if (this.DataField.NullValue != null)
				{
					if (this.DataField.NullUsage == NullUsage.AssumeValue)
						expr.TrueExpression = expr.FalseExpression = this.BuildLowerBoundExpression(sortDirection);
					else
					{
						expr.TrueExpression = new NumericLeaf() { Value = null };
						expr.FalseExpression = this.BuildLowerBoundExpression(sortDirection);
					}
				}
				else
				{
					expr.TrueExpression = new NumericLeaf() { Value = null };
					expr.FalseExpression = this.BuildLowerBoundExpression(sortDirection);
				}

				// Every path builds an expression, so this grouping always reports itself as
				// supported.
				supported = true;
				return new TreeGroupingExpression { Tree = expr };
			}
		}
	}
}
