/*
 * Sorts values into a chain of consecutive intervals of differing sizes. For ascending order the
 * chain starts at Origin and grows upward; for descending order it starts at Origin and grows
 * downward. Values before Origin fall into a lower group, and values past the last interval fall
 * into an upper group. Each method converts Origin, the value and every interval size to double.
 * It then walks intervalDefinitions in list order, adding sizes to a running bound or subtracting
 * them from it. OpenEndPoint picks which edge an interval excludes: Right gives [start, end) and
 * Left gives (start, end].
 */
using System;
using SysaVo.WinForms.Internal;


namespace SysaVo.WinForms.Data
{
	partial class DataField
	{
		/// <summary>
		/// Represents abstract value grouping that splits the range of values depending on the origin and size of each interval.
		/// </summary>
		public abstract partial class VariableSizeIntervalGrouping<TValue, TSize> :
			IntervalGrouping<TValue>
			where TValue : struct, IComparable<TValue>
		{
			protected sealed override TValue GetIntervalStartDescending(TValue value)
			{
				// Only this method of the four shown calls this before reading Origin; the others
				// use Origin and intervalDefinitions as they stand.
				MatchOriginAndIntervalOrderWithSortDirection(SortDirection.Descending);
				double originNumericValue = ToNumeric(Origin);
				double valueNumericValue = ToNumeric(value);

				// Values above Origin sort first when descending, so they get the upper group,
				// whose start is MaxValue. A value equal to Origin lands here only when the right
				// edge is open.
				if (originNumericValue <= valueNumericValue && OpenEndPoint == EndPoint.Right)
				{
					return MaxValue;
				}
				if (originNumericValue < valueNumericValue && OpenEndPoint == EndPoint.Left)
				{
					return MaxValue;
				}
				if (intervalDefinitions == null)
				{
					return FromNumeric(originNumericValue);
				}
				foreach (
					IntervalDefinition<TSize> intervalDefinition in intervalDefinitions)
				{
					double sizeNumericValue = ConvertSizeToDouble(
						intervalDefinition.Size);

					// In descending order an interval's start is its upper bound. Example: Origin
					// 10, sizes 5 then 3, Right open. A value of 7 lies in [5,10), so this returns
					// 10.
					if (
						originNumericValue - sizeNumericValue <= valueNumericValue && 
						valueNumericValue < originNumericValue &&
						OpenEndPoint == EndPoint.Right)
					{
						return FromNumeric(originNumericValue);
					}
					if (
						originNumericValue - sizeNumericValue < valueNumericValue && 
						valueNumericValue <= originNumericValue &&
						OpenEndPoint == EndPoint.Left)
					{
						return FromNumeric(originNumericValue);
					}
					// Step the bound down past this interval. In the example a value of 4 fails
					// [5,10), moves on to [2,5) and returns 5.
					originNumericValue -= sizeNumericValue;
				}
				// Values below every interval share the lower group, which starts at the last
				// bound reached. In the example a value of 1 gets 2.
				return FromNumeric(originNumericValue);
			}

			/// <summary>
			/// Returns the upper bound of the ascending interval holding the value. Example: Origin
			/// 10, sizes 5 then 3, Right open. A value of 12 gives 15, 16 gives 18, 20 gives
			/// MaxValue and 9 gives Origin.
			/// </summary>
			protected sealed override TValue GetIntervalEndAscending(TValue value)
			{
				double originNumericValue = ToNumeric(Origin);
				double valueNumericValue = ToNumeric(value);

				// With Left open, a value exactly equal to Origin belongs to the lower group,
				// because intervals exclude their start.
				if (originNumericValue > valueNumericValue && OpenEndPoint == EndPoint.Right)
				{
					return Origin;
				}
				if (originNumericValue >= valueNumericValue && OpenEndPoint == EndPoint.Left)
				{
					return Origin;
				}
				if (intervalDefinitions == null)
				{
					return MaxValue;
				}
				foreach (
					IntervalDefinition<TSize> intervalDefinition in intervalDefinitions)
				{
					double sizeNumericValue = ConvertSizeToDouble(
						intervalDefinition.Size);

					if (
						originNumericValue <= valueNumericValue &&  
						valueNumericValue < originNumericValue + sizeNumericValue &&
						OpenEndPoint == EndPoint.Right)
					{
						return FromNumeric(originNumericValue + sizeNumericValue);
					}
					if (
						originNumericValue < valueNumericValue &&  
						valueNumericValue <= originNumericValue + sizeNumericValue &&
						OpenEndPoint == EndPoint.Left)
					{
						return FromNumeric(originNumericValue + sizeNumericValue);
					}
					originNumericValue += sizeNumericValue;
				}
				// The value lies beyond the last interval, so it is in the open-ended upper group.
				return MaxValue;
			}

			/// <summary>
			/// Mirrors GetIntervalStartDescending but returns the lower bound. In that example a
			/// value of 4 gives 5 − 3 = 2, and a value of 1 gives MinValue.
			/// </summary>
			protected sealed override TValue GetIntervalEndDescending(TValue value)
			{
				double originNumericValue = ToNumeric(Origin);
				double valueNumericValue = ToNumeric(value);

				if (originNumericValue <= valueNumericValue && OpenEndPoint == EndPoint.Right)
				{
					return Origin;
				}
				if (originNumericValue < valueNumericValue && OpenEndPoint == EndPoint.Left)
				{
					return Origin;
				}
				if (intervalDefinitions == null)
				{
					return MinValue;
				}
				foreach (
					IntervalDefinition<TSize> intervalDefinition in intervalDefinitions)
				{
					double sizeNumericValue = ConvertSizeToDouble(
						intervalDefinition.Size);

					if (
						originNumericValue - sizeNumericValue <= valueNumericValue && 
						valueNumericValue < originNumericValue &&
						OpenEndPoint == EndPoint.Right)
					{
						return FromNumeric(originNumericValue - sizeNumericValue);
					}
					if (
						originNumericValue - sizeNumericValue < valueNumericValue && 
						valueNumericValue <= originNumericValue &&
						OpenEndPoint == EndPoint.Left)
					{
						return FromNumeric(originNumericValue - sizeNumericValue);
					}
					originNumericValue -= sizeNumericValue;
				}
				return MinValue;
			}

			/// <summary>
			/// Follows the same walk as GetIntervalEndAscending, but returns a group title rather
			/// than a bound.
			/// </summary>
			protected sealed override string GetIntervalTitleAscending(TValue value)
			{
				double originNumericValue = ToNumeric(Origin);
				double valueNumericValue = ToNumeric(value);

				if (originNumericValue > valueNumericValue && OpenEndPoint == EndPoint.Right)
				{
					return LowerGroupTitle;
				}
				if (originNumericValue >= valueNumericValue && OpenEndPoint == EndPoint.Left)
				{
					return LowerGroupTitle;
				}
				if (intervalDefinitions == null)
				{
					return UpperGroupTitle;
				}
				foreach (
					IntervalDefinition<TSize> intervalDefinition in intervalDefinitions)
				{
					double sizeNumericValue = ConvertSizeToDouble(
						intervalDefinition.Size);

					if (
						originNumericValue <= valueNumericValue && 
						valueNumericValue < originNumericValue + sizeNumericValue &&
						OpenEndPoint == EndPoint.Right)
					{
						// A definition without its own title falls back to the grouping's Title.
						return intervalDefinition.Title ?? Title;
					}
					if (
						originNumericValue < valueNumericValue && 
						valueNumericValue <= originNumericValue + sizeNumericValue &&
						OpenEndPoint == EndPoint.Left)
					{
						return intervalDefinition.Title ?? Title;
					}
					originNumericValue += sizeNumericValue;
				}
				return UpperGroupTitle;
			}

			/// <summary>
			/// Mirrors GetIntervalEndDescending, giving UpperGroupTitle above Origin and
			/// LowerGroupTitle below the last interval.
			/// </summary>
			protected sealed override string GetIntervalTitleDescending(TValue value)
			{
				double originNumericValue = ToNumeric(Origin);
				double valueNumericValue = ToNumeric(value);

				if (originNumericValue <= valueNumericValue && OpenEndPoint == EndPoint.Right)
				{
					return UpperGroupTitle;
				}
				if (originNumericValue < valueNumericValue && OpenEndPoint == EndPoint.Left)
				{
					return UpperGroupTitle;
				}
				if (intervalDefinitions == null)
				{
					return LowerGroupTitle;
				}
				foreach (
					IntervalDefinition<TSize> intervalDefinition in intervalDefinitions)
				{
					double sizeNumericValue = ConvertSizeToDouble(
						intervalDefinition.Size);

					if (
						originNumericValue - sizeNumericValue <= valueNumericValue && 
						valueNumericValue < originNumericValue &&
						OpenEndPoint == EndPoint.Right)
					{
						return intervalDefinition.Title ?? Title;
					}
					if (
						originNumericValue - sizeNumericValue < valueNumericValue && 
						valueNumericValue <= originNumericValue &&
						OpenEndPoint == EndPoint.Left)
					{
						return intervalDefinition.Title ?? Title;
					}
					originNumericValue -= sizeNumericValue;
				}
				return LowerGroupTitle;
			}

			/// <summary>
			/// Reverses intervalDefinitions in place by swapping elements from both ends toward the
			/// middle. With an odd count the middle element stays put.
			/// </summary>
			protected void ReverseIntevals(bool reversed)
			{
				if (intervalDefinitions == null)
				{
					return;
				}
				for (int i = 0, j = intervalDefinitions.Count - 1; i < j; i++, j--)
				{
					IntervalDefinition<TSize> intervalDefinition = intervalDefinitions[i];

					intervalDefinitions[i] = intervalDefinitions[j];
					intervalDefinitions[j] = intervalDefinition;
				}
				// Skipped when the list is null, so IntervalsReversed then keeps its previous
				// value.
				IntervalsReversed = reversed;
			}
		}
	}
}
