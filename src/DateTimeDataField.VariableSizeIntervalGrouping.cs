/*
 * Adapts the generic variable-size interval grouping to DateTime values with TimeSpan sizes. Both
 * are turned into tick counts as doubles, so the base class can do its interval arithmetic on
 * numbers and turn the results back into dates through FromNumeric. The display format is read
 * from the field's format and culture on first use and then cached.
 */
using System.Data.SqlTypes;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;
using System.ComponentModel;
using System;
using System.Windows.Forms;

namespace SysaVo.WinForms.Data
{
	public sealed partial class DateTimeDataField
	{

		public partial class VariableSizeIntervalGrouping : VariableSizeIntervalGrouping<DateTime, TimeSpan>,
			 IPropertyManagerContainer
		{
			/// <exclude />
			[DefaultValue((string) null)]
			public string DateTimeDisplayFormat
			{
				get
				{
					// A null or empty cache is resolved again on each read, so it falls back to
					// the field's format and culture.
					if (String.IsNullOrEmpty(cachedDateTimeFormat))
					{
						cachedDateTimeFormat = DateTimeDataField.ResolveDateTimeFormat(DataField.Format, DataField.Culture);
					}
					return cachedDateTimeFormat;
				}
				set
				{
					cachedDateTimeFormat = propertyManager.Set(value, Defaults.OneValue);
				}
			}

			#region Base Class Method Overrides

			/// <exclude />
			protected override double ToNumeric(DateTime value)
			{
				return value.Ticks;
			}

			/// <exclude />
			internal override double ConvertSizeToDouble(TimeSpan span)
			{
				return span.Ticks;
			}

			/// <exclude />
			protected override DateTime FromNumeric(double value)
			{
				// The cast drops any fractional tick, so 10.7 becomes 10 ticks.
				return new DateTime((long) value);
			}

			/// <exclude />
			protected override DateTime MinValue
			{
				get
				{
					return DateTime.MinValue;
				}
			}

			/// <exclude />
			protected override DateTime MaxValue
			{
				get
				{
					// The upper bound stays within the range SqlDateTime can hold.
					return SqlDateTime.MaxValue.Value;
				}
			}

			/// <exclude />
			protected override Control GetInputControlsInternal()
			{
				DateTimeIntervalGroupMembershipControl control = new DateTimeIntervalGroupMembershipControl();
				// The control is bound to this grouping before the caller receives it.
				control.SetGroupMembership(this);
				return control;
			}

			#endregion

			private static class Defaults
			{
				public const int ZeroValue = 0;
				public const int OneValue = 1;
			}
		}
	}
}
