using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed partial class DateTimeDataField
	{
		/// <summary>
		/// A group of an integer-keyed date grouping: a value belongs when the grouping gives it the
		/// group's key, so the null group (null key) takes the null values.
		/// </summary>
		private partial class DateTimeGroupDefinition
		{
			private readonly EqualKeyGrouping<int, System.DateTime> keyGrouping;
			private readonly int? key;

			public DateTimeGroupDefinition(EqualKeyGrouping<int, System.DateTime> keyGrouping, int? key,
				FormatStringExpander formatStringExpander, DataFieldCollection dataFields, GroupMembershipBase groupMembership)
				: base(formatStringExpander, dataFields, groupMembership)
			{
				this.keyGrouping = keyGrouping;
				this.key = key;
			}

			/// <summary>Gets the key of this group; null for the null group.</summary>
			public int? Key
			{
				get { return key; }
			}

			public override bool Belongs(object value)
			{
				return keyGrouping.GetKeyFromValue(value) == key;
			}
		}
	}
}
