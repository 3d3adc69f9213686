using System;
using System.ComponentModel;
using System.Globalization;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed partial class DateTimeDataField
	{
		public sealed partial class WeekGroupMembership
		{
			/// <summary>Slot 0 is MergeMonths, slot 1 MergeYears.</summary>
			private static readonly string[] propertyNames = new string[] { "MergeMonths", "MergeYears" };
			private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[0]);

			/// <summary>Gets or sets whether the same week of different months falls into one group.</summary>
			[DefaultValue(false)]
			public bool MergeMonths
			{
				get { return mergeMonths; }
				set
				{
					if (mergeMonths != value)
					{
						mergeMonths = propertyManager.Set(value, 0);
						NotifyChanged();
					}
				}
			}

			/// <summary>Gets or sets whether the same week of different years falls into one group.</summary>
			[DefaultValue(false)]
			public bool MergeYears
			{
				get { return mergeYears; }
				set
				{
					if (mergeYears != value)
					{
						mergeYears = propertyManager.Set(value, 1);
						NotifyChanged();
					}
				}
			}

			protected override System.Windows.Forms.Control GetInputControlsInternal()
			{
				return new WeekOfMonthGroupMembershipControl { GroupMembership = this };
			}

			/// <summary>
			/// A week group. "Name" gives the week of the month ("In week 2") and "FullName" its
			/// ordinal ("In the Second week"); both are followed by the month and year that are not
			/// merged, e.g. "In week 2, March 2024".
			/// </summary>
			private sealed class WeekGroupDefinition : DateTimeGroupDefinition
			{
				private DateTime? value;
				private bool mergeYears;
				private bool mergeMonths;

				public WeekGroupDefinition(EqualKeyGrouping<int, DateTime> grouping, int? key,
					FormatStringExpander formatStringExpander, DataFieldCollection dataFields, GroupMembershipBase groupMembership)
					: base(grouping, key, formatStringExpander, dataFields, groupMembership)
				{
				}

				/// <summary>Stores the value the group was made from.</summary>
				internal void SetValue(DateTime? value)
				{
					this.value = value;
				}

				/// <summary>Stores MergeYears.</summary>
				internal void SetMergeYears(bool mergeYears)
				{
					this.mergeYears = mergeYears;
				}

				/// <summary>Stores MergeMonths.</summary>
				internal void SetMergeMonths(bool mergeMonths)
				{
					this.mergeMonths = mergeMonths;
				}

				protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item,
					FormatStringExpander.Token token, CultureInfo culture)
				{
					if (token.Value != KnownMacroNames[1] && token.Value != KnownMacroNames[2])
					{
						base.ExpandMacro(ref item, token, culture);
						return;
					}
					if (item == null)
						item = new FormatStringExpander.TextItem();
					if (!Key.HasValue)
					{
						item.Value = Resources.NoWeek;
						return;
					}
					if (!value.HasValue)
					{
						// A group made from its key alone knows no date to name.
						item.Value = Key.Value.ToString(culture);
						return;
					}

					DateTime date = value.Value;
					int week = GetWeekOfMonth(date);
					string text;
					if (token.Value == KnownMacroNames[1])
						text = string.Format(culture, Resources.WeekOfMonthIn, week);
					else
					{
						string[] ordinals = { Resources.First, Resources.Second, Resources.Third, Resources.Fourth, Resources.Fifth };
						text = string.Format(culture, Resources.WeekOfMonthIs, week <= ordinals.Length ? ordinals[week - 1] : week.ToString(culture));
					}
					if (!mergeMonths && !mergeYears)
						text += ", " + date.ToString("y", culture);
					else if (!mergeMonths)
						text += ", " + DateTimeFormatInfo.GetInstance(culture).GetMonthName(date.Month);
					else if (!mergeYears)
						text += ", " + date.Year.ToString(culture);
					item.Value = text;
				}
			}
		}
	}
}
