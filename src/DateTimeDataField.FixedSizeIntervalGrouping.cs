/*
 * Adds two display formats, one for time spans and one for dates, to the fixed-size interval
 * grouping, and gives it date bounds. A PropertyManager tracks which of the two formats are set or
 * dirty. Each persistence override calls the base first, then works on this class's manager.
 * ResolveNestedProperties and RestorePropertyManagers must use the same level scheme. Save and
 * Load handle the two formats by the same rules.
 */
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
	public sealed partial class DateTimeDataField
	{
		public partial class FixedSizeIntervalGrouping
		{
			private static readonly string[] DisplayFormatNames;

			private string timeSpanFormat;

			private string dateTimeFormat;

			/// <summary>
			/// Property slots are DisplayFormatNames in order (see FormatIndexes).
			/// </summary>
			private PropertyManager propertyManager = new PropertyManager(DisplayFormatNames, new int[0]);

			/// <summary>
			/// The grouping's lower bound is the smallest DateTime, unlike the upper bound.
			/// </summary>
			protected override DateTime MinValue
			{
				get { return DateTime.MinValue; }
			}

			protected override DateTime MaxValue
			{
				// As in the variable-size grouping, the upper bound stays within SQL date columns.
				get { return SqlDateTime.MaxValue.Value; }
			}

			[CLSCompliant(false)]
			protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				// This manager's state goes at the given level and index, and the base's state
				// goes one level deeper at index 0. RestorePropertyManagers reads in the same
				// layout, so changing one without the other misaligns the saved states.
				this.propertyManager.SaveState(savedPropertyManagers, level, index);
				base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
				// The flags the base reported are combined with this manager's, so either side
				// being set or dirty makes the result true.
				isAnyPropertySet = isAnyPropertySet | this.propertyManager.IsAnySet;
				isAnyPropertyDirty = isAnyPropertyDirty | this.propertyManager.IsAnyDirty;
			}

			[CLSCompliant(false)]
			protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
				// Mirrors ResolveNestedProperties: this state at the level, the base's at level +
				// 1, index 0.
				this.propertyManager.RestoreFromState(savedPropertyManagers, level, index);
				base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
			}

			protected override void ResetDirty()
			{
				base.ResetDirty();
				this.propertyManager.ResetDirty();
			}

			protected override void MakeSetDirty()
			{
				base.MakeSetDirty();
				this.propertyManager.MakeSetDirty();
			}

			[CLSCompliant(false)]
			protected override void Save(IPersistWriter writer)
			{
				base.Save(writer);
				this.propertyManager.Save(writer);
				// Each format is written only when the manager says its slot should be serialized
				// for this writer.
				if (this.propertyManager.ShouldSerialize(writer, FormatIndexes.TimeSpanFormatIndex))
					writer.Write("TimeSpanDisplayFormat", this.timeSpanFormat);
				if (this.propertyManager.ShouldSerialize(writer, FormatIndexes.DateTimeFormatIndex))
					writer.Write("DateTimeDisplayFormat", this.dateTimeFormat);
			}

			[CLSCompliant(false)]
			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);
				this.propertyManager.Load(reader);
				// With ApplyProperties clear, a format the reader does not supply is reset to
				// null. With it set, the current format is kept.
				bool resetMissing = (reader.Style & PersistStyle.ApplyProperties) == 0;
				bool found = false;
				if (this.propertyManager.ShouldSerialize(reader, FormatIndexes.TimeSpanFormatIndex))
				{
					string str = null;
					found = reader.Read("TimeSpanDisplayFormat", ref str);
					// The value goes through Set so the manager marks the slot as set, and the
					// field keeps the value Set returns.
					if (found)
						this.timeSpanFormat = this.propertyManager.Set<string>(str, FormatIndexes.TimeSpanFormatIndex);
				}
				if (resetMissing && !found)
					ResetTimeSpanDisplayFormat();
				// Cleared so the date format's reset does not depend on whether the time span
				// format was found.
				found = false;
				if (this.propertyManager.ShouldSerialize(reader, FormatIndexes.DateTimeFormatIndex))
				{
					string str = null;
					found = reader.Read("DateTimeDisplayFormat", ref str);
					if (found)
						this.dateTimeFormat = this.propertyManager.Set<string>(str, FormatIndexes.DateTimeFormatIndex);
				}
				if (resetMissing && !found)
					ResetDateTimeDisplayFormat();
			}

			/// <summary>
			/// These ShouldSerialize and Reset methods follow the naming pattern that designers use
			/// to decide whether a property is persisted and how it is reset.
			/// </summary>
			private bool ShouldSerializeTimeSpanDisplayFormat()
			{
				return this.propertyManager.IsSet(FormatIndexes.TimeSpanFormatIndex);
			}

			[EditorBrowsable(EditorBrowsableState.Never)]
			public void ResetTimeSpanDisplayFormat()
			{
				this.timeSpanFormat = this.propertyManager.Reset<string>(FormatIndexes.TimeSpanFormatIndex, null);
			}

			private bool ShouldSerializeDateTimeDisplayFormat()
			{
				return this.propertyManager.IsSet(FormatIndexes.DateTimeFormatIndex);
			}

			[EditorBrowsable(EditorBrowsableState.Never)]
			public void ResetDateTimeDisplayFormat()
			{
				this.dateTimeFormat = this.propertyManager.Reset<string>(FormatIndexes.DateTimeFormatIndex, null);
			}
		}
	}
}
