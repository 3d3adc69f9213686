using System;

namespace SysaVo.WinForms.Data
{
	public sealed partial class DateTimeDataField
	{
		#region Max

		private class MaxAggregation : IAggregationMethod<DateTime?>
		{

			string IAggregationMethod.DisplayName
			{
				get
				{
					return Resources.MaxAggregationMethodName;
				}
			}

			string IAggregationMethod.Key
			{
				get
				{
					return "Max";
				}
			}

			/// <exclude />
			public Internal.NumericConverter GetNumericConverter(Type T)
			{
				// Returning null gives no numeric conversion for this method.
				return null;
			}
			
			public DateTime? Aggregate(DateTime? accumulation, DateTime? value, int count, bool isFinal)
			{
				// A null accumulation means nothing has been seen yet; the first non-null value
				// becomes the running maximum.
				if (!accumulation.HasValue)
				{
					if (!value.HasValue)
					{
						return accumulation;
					}
					return value;
				}

				// Null values are skipped, so a group with only nulls aggregates to null.
				if (!value.HasValue)
				{
					return accumulation;
				}
				// On equal dates the incoming value is kept; both are the same instant, so the
				// result does not change.
				return accumulation.Value > value.Value ? accumulation : value;
			}

		}

		#endregion

		#region Min

		private class MinAggregation : IAggregationMethod<DateTime?>
		{

			string IAggregationMethod.DisplayName
			{
				get
				{
					return Resources.MinAggregationMethodName;
				}
			}

			string IAggregationMethod.Key
			{
				get
				{
					return "Min";
				}
			}

			/// <exclude />
			public Internal.NumericConverter GetNumericConverter(Type T)
			{
				return null;
			}
			
			public DateTime? Aggregate(DateTime? accumulation, DateTime? value, int count, bool isFinal)
			{
				// Same null rules as the maximum: nulls never replace a value, and an all-null
				// group yields null.
				if (!accumulation.HasValue)
				{
					if (!value.HasValue)
					{
						return accumulation;
					}
					return value;
				}

				if (!value.HasValue)
				{
					return accumulation;
				}
				// On equal dates the incoming value wins, which does not change the result.
				return accumulation.Value < value.Value ? accumulation : value;
			}
		}

		#endregion

		/// <summary>
		/// Provides a number of standard <see cref="DataField.IAggregationMethod{Numeric}"/> implementations for use with
		/// the <see cref="DateTimeDataField"/> class.
		/// </summary>
		public static class AggregationMethods
		{
			/// <summary>
			/// Gets the <see cref="DataField.IAggregationMethod{Numeric}"/> that returns the maximum value within
			/// a group.
			/// </summary>
			/// <value>The maximum aggregation method.</value>
			public static DataField.IAggregationMethod<DateTime?> Max
			{
				get
				{
					// Each read returns a new instance, so callers never share one aggregation
					// object.
					return new MaxAggregation();
				}
			}

			/// <summary>
			/// Gets the <see cref="DataField.IAggregationMethod{Numeric}"/> that returns the minimum value within
			/// a group.
			/// </summary>
			/// <value>The minimum aggregation method.</value>
			public static DataField.IAggregationMethod<DateTime?> Min
			{
				get
				{
					return new MinAggregation();
				}
			}

			/// <summary>
			/// Gets the <see cref="DataField.IAggregationMethod{Numeric}"/> that returns the first value within
			/// a group.
			/// </summary>
			/// <value>The first aggregation method.</value>
			public static DataField.IAggregationMethod<DateTime?> First
			{
				get
				{
					return new DataField.FirstAggregationMethod<DateTime?>();
				}
			}

			/// <summary>
			/// Gets the <see cref="DataField.IAggregationMethod{Numeric}"/> that returns the last value within
			/// a group.
			/// </summary>
			/// <value>The last aggregation method.</value>
			public static DataField.IAggregationMethod<DateTime?> Last
			{
				get
				{
					return new DataField.LastAggregationMethod<DateTime?>();
				}
			}
		}
	}
}
