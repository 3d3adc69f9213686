/*
 * Represents a date that is either a fixed DateTime or one computed from the current clock: Today
 * or Now, moved by a DateTimeSpan offset into the past or the future. The four fields are
 * persisted through IPersistWriter and IPersistReader. ToPresetValue and FromPresetValue map
 * between the fields and the PresetVariableDateTimes choices, with XValue supplying the count for
 * the "X units" presets. GetLeaf and the implicit operators move values between this struct,
 * DateTimeLeaf/VariableDateTimeLeaf operands and a concrete DateTime. Every read of Day, Month,
 * Year or the DateTime conversion recomputes relative dates from the clock.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	using SysaVo.WinForms.Internal;

	public struct VariableDateTime : IPersistable
	{
		#region Private fields
		/// <summary>
		/// Used only when dateType is Fixed; ignored by the DateTime conversion and by GetLeaf
		/// otherwise.
		/// </summary>
		private System.DateTime fixedDate;
		/// <summary>
		/// DateTimeSpan is a reference type, because it is compared with and set to null. Copying
		/// this struct therefore copies the reference, and every copy shares the same span object.
		/// </summary>
		private DateTimeSpan offset;
		/// <summary>
		/// Selects the base date: Fixed uses fixedDate, Today uses midnight of the current day, and
		/// Now uses the current clock time.
		/// </summary>
		private VariableDateTimeLeaf.VariableDateType dateType;
		/// <summary>
		/// Only Past is tested. Any other value, including the enum's default, adds the offset
		/// instead of subtracting it.
		/// </summary>
		private VariableDateTimeLeaf.OffsetDirection offsetDirection;
	    #endregion

	    #region Implementation of IPersistable
		/// <summary>
		/// Explicit interface implementation that forwards to the private Save, so callers need an
		/// IPersistable reference to persist the value.
		/// </summary>
		void IPersistable.Save(IPersistWriter writer)
		{
			Save(writer);
		}

		/// <summary>
		/// Writes the four fields under fixed keys. Load looks entries up by the same keys, so
		/// renaming a key here breaks reading previously saved data.
		/// </summary>
		private void Save(IPersistWriter writer)
		{
			writer.Write("FixedDate", FixedDate);
			// The declared type is passed so the writer can persist the span, including a null
			// Offset, as a DateTimeSpan.
			writer.WriteObject("Offset", Offset, typeof(DateTimeSpan));
			// Enums are stored as their int value widened to ulong. The enum type is passed
			// alongside so the reader can convert the number back.
			writer.WriteEnum("DateType", (ulong)(int)DateType, typeof(VariableDateTimeLeaf.VariableDateType));
			writer.WriteEnum("OffsetDirection", (ulong)(int)OffsetDirection, typeof(VariableDateTimeLeaf.OffsetDirection));
		}

		void IPersistable.Load(IPersistReader reader)
		{
			Load(reader);
		}

		/// <summary>
		/// Reads each field independently. A missing entry either resets that field to its default
		/// or leaves its current value, depending on the reader's style.
		/// </summary>
		private void Load(IPersistReader reader)
		{
			// Bit 1 of the reader style decides what happens to missing entries. When the bit is
			// clear, each missing field is reset to a default. When it is set, fields keep
			// whatever value they held before Load.
			bool useDefaults = ((int)reader.Style & 1) == 0;
			bool result = default(bool);
			System.DateTime variableFixedDateValue = default(System.DateTime);
			// Read reports through its return value whether the "FixedDate" entry was found.
			result = reader.Read("FixedDate", ref variableFixedDateValue);
			if (result) {
				FixedDate = variableFixedDateValue;
			}
			else if (useDefaults) {
				FixedDate = default(System.DateTime);
			}
			DateTimeSpan variableOffsetValue = default(DateTimeSpan);
			// The current Offset is passed in as the existing value for the reader to work with.
			// The out flag then reports whether an "Offset" entry was present.
			variableOffsetValue = (DateTimeSpan)reader.ReadObject("Offset", Offset, typeof(DateTimeSpan), out result);
			if (result) {
				Offset = variableOffsetValue;
			}
			else if (useDefaults) {
				// With defaults applied, a missing offset becomes null. ToPresetValue treats a
				// null offset as the Today preset.
				Offset = null;
			}
			VariableDateTimeLeaf.VariableDateType variableDateTypeValue = default(VariableDateTimeLeaf.VariableDateType);
			variableDateTypeValue = (VariableDateTimeLeaf.VariableDateType)reader.ReadEnum("DateType", typeof(VariableDateTimeLeaf.VariableDateType), out result);
			if (result) {
				DateType = variableDateTypeValue;
			}
			else if (useDefaults) {
				// The default kind is Today, not Fixed. A stream with no DateType entry therefore
				// yields a date relative to the current day.
				DateType = VariableDateTimeLeaf.VariableDateType.Today;
			}
			VariableDateTimeLeaf.OffsetDirection variableOffsetDirectionValue = default(VariableDateTimeLeaf.OffsetDirection);
			variableOffsetDirectionValue = (VariableDateTimeLeaf.OffsetDirection)reader.ReadEnum("OffsetDirection", typeof(VariableDateTimeLeaf.OffsetDirection), out result);
			if (result) {
				OffsetDirection = variableOffsetDirectionValue;
			}
			else if (useDefaults) {
				// Future is the default direction, matching the DateTime conversion, which adds
				// the offset whenever the direction is not Past.
				OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future;
			}
		}
        #endregion

		#region Public properties
		/// <summary>
		/// Gets or sets date and time which is stored as fixed date.
		/// </summary>
		/// <value>Date and time which is stored as fixed date.</value>
		public System.DateTime FixedDate
		{
			get
			{
				return fixedDate;
			}
			set
			{
				fixedDate = value;
			}
		}

        /// <summary>
        /// Gets or sets time offset.
        /// </summary>
        /// <value>Offset.</value>
        /// <remarks>This property is used when DateType is not Fixed.</remarks>
	    public DateTimeSpan Offset
	    {
            get
            {
                return offset;
            }
            set
			{
				offset = value;
			}
		}

		/// <summary>
		/// Gets or sets variable date type.
		/// </summary>
		/// <value>Variable date type.</value>
		public VariableDateTimeLeaf.VariableDateType DateType
		{
			get
			{
				return dateType;
			}
			set
			{
				dateType = value;
			}
		}

		/// <summary>
		/// Gets or sets direction of the offset.
		/// </summary>
		/// <value>Direction of the offset.</value>
        /// <remarks>If OffsetDirection is VariableDateTimeLeaf.OffsetDirection.Past is specified then now date value will be decreased by quantity specified in VariableDateTime.Offset property. Otherwise - increased.</remarks>
		public VariableDateTimeLeaf.OffsetDirection OffsetDirection
		{
			get
			{
				return offsetDirection;
			}
			set
			{
				offsetDirection = value;
			}
		}

		/// <summary>
		/// Day value of the current DateTime object. Read-only property.
		/// <seealso cref="System.DateTime.Day">DateTime.Day</seealso>.
		/// </summary>
		public int Day
		{
			get
			{
				// Goes through the implicit DateTime conversion, so for Today or Now the value is
				// recomputed on every call. Reading Day and then Month around midnight can observe
				// two different dates.
				return ((System.DateTime)this).Day;
			}
		}

		/// <summary>
		/// Month value of the current DateTime object. Read-only property.
		/// <seealso cref="System.DateTime.Month">DateTime.Month</seealso>.
		/// </summary>
		public int Month
		{
			get
			{
				return ((System.DateTime)this).Month;
			}
		}

		/// <summary>
		/// Year value of the current DateTime object. Read-only property.
		/// <seealso cref="System.DateTime.Year">DateTime.Year</seealso>.
		/// </summary>
		public int Year
		{
			get
			{
				return ((System.DateTime)this).Year;
			}
		}

        /// <summary>
        /// <para>Converts VariableDateTime value to the integer numeric representation.</para>
        /// <seealso cref="PresetVariableDateTimes">PresetVariableDateTimes</seealso> for further details.
        /// </summary>
        /// <returns>Integer XValue representation of the current VariableDateTime value.</returns>
	    public int XValue
        {
            get
            {
                // Returns the offset component that matches the "X units" preset chosen by
                // ToPresetValue. For example, Offset Days = 10 with Past gives
                // VariableDateXDaysAgo and returns 10.
                switch (ToPresetValue())
                {
                    case PresetVariableDateTimes.VariableDateXMinutesAgo:
                    case PresetVariableDateTimes.VariableDateXMinutesFromNow:
                        return Offset.Minutes;
                    case PresetVariableDateTimes.VariableDateXHoursAgo:
                    case PresetVariableDateTimes.VariableDateXHoursFromNow:
                        return Offset.Hours;
                    case PresetVariableDateTimes.VariableDateXDaysAgo:
                    case PresetVariableDateTimes.VariableDateXDaysFromNow:
                        return Offset.Days;
                    case PresetVariableDateTimes.VariableDateXMonthsAgo:
                    case PresetVariableDateTimes.VariableDateXMonthsFromNow:
                        return Offset.Months;
                    case PresetVariableDateTimes.VariableDateXYearsAgo:
                    case PresetVariableDateTimes.VariableDateXYearsFromNow:
                        return Offset.Years;
                }
                // Named presets such as VariableDateLastWeek, as well as Today and Fixed, fall
                // through to 0. For example, Days = 7 maps to LastWeek, so XValue is 0 rather than
                // 7.
                return 0;
            }
	    }
		#endregion

		/// <summary>
		/// Classifies the current fields as one preset. Checks run in a fixed order and the first
		/// match wins, so the order of the if statements decides which preset a mixed offset
		/// reports. DateType is not consulted apart from Fixed, so Now and Today offsets are
		/// classified the same way.
		/// </summary>
		public PresetVariableDateTimes ToPresetValue()
		{
			if (DateType == VariableDateTimeLeaf.VariableDateType.Fixed)
			    return PresetVariableDateTimes.VariableDateFixed;
			// A null or Empty offset always reports Today, even when DateType is Now.
			if (Offset == null || Offset.Empty)
			    return PresetVariableDateTimes.VariableDateToday;
			if (OffsetDirection == VariableDateTimeLeaf.OffsetDirection.Past)
			{
			    // Exact-one checks come before the general non-zero checks. For example, Minutes =
			    // 5 with Hours = 1 reports VariableDateLastHour, because the Minutes == 1 test
			    // fails and the Hours == 1 test matches first.
			    if (Offset.Minutes == 1)
			        return PresetVariableDateTimes.VariableDateLastMinute;
			    if (Offset.Hours == 1)
			        return PresetVariableDateTimes.VariableDateLastHour;
			    if (Offset.Days == 1)
			        return PresetVariableDateTimes.VariableDateYesterday;
			    // Seven days is recognised as a week only after the Days == 1 test, and months
			    // equal to 3 count as a quarter.
			    if (Offset.Days == 7)
			        return PresetVariableDateTimes.VariableDateLastWeek;
			    if (Offset.Months == 1)
			        return PresetVariableDateTimes.VariableDateLastMonth;
			    if (Offset.Months == 3)
			        return PresetVariableDateTimes.VariableDateLastQuarter;
			    if (Offset.Years == 1)
			        return PresetVariableDateTimes.VariableDateLastYear;
			    // Reached when no exact named value matched. The smallest non-zero unit wins, so
			    // Days = 2 with Months = 4 reports VariableDateXDaysAgo.
			    if (Offset.Minutes != 0)
			        return PresetVariableDateTimes.VariableDateXMinutesAgo;
			    if (Offset.Hours != 0)
			        return PresetVariableDateTimes.VariableDateXHoursAgo;
			    if (Offset.Days != 0)
			        return PresetVariableDateTimes.VariableDateXDaysAgo;
			    if (Offset.Months != 0)
			        return PresetVariableDateTimes.VariableDateXMonthsAgo;
			    if (Offset.Years != 0)
			        return PresetVariableDateTimes.VariableDateXYearsAgo;
			    // An offset that is neither null nor Empty but has no non-zero minute, hour, day,
			    // month or year component falls back to Fixed.
			    return PresetVariableDateTimes.VariableDateFixed;
			}
			// Every direction other than Past takes this branch, which mirrors the Past checks
			// with the future-facing presets.
			if (Offset.Minutes == 1)
			    return PresetVariableDateTimes.VariableDateNextMinute;
			if (Offset.Hours == 1)
			    return PresetVariableDateTimes.VariableDateNextHour;
			if (Offset.Days == 1)
			    return PresetVariableDateTimes.VariableDateTomorrow;
			if (Offset.Days == 7)
			    return PresetVariableDateTimes.VariableDateNextWeek;
			if (Offset.Months == 1)
			    return PresetVariableDateTimes.VariableDateNextMonth;
			if (Offset.Months == 3)
			    return PresetVariableDateTimes.VariableDateNextQuarter;
			if (Offset.Years == 1)
			    return PresetVariableDateTimes.VariableDateNextYear;
			if (Offset.Minutes != 0)
			    return PresetVariableDateTimes.VariableDateXMinutesFromNow;
			if (Offset.Hours != 0)
			    return PresetVariableDateTimes.VariableDateXHoursFromNow;
			if (Offset.Days != 0)
			    return PresetVariableDateTimes.VariableDateXDaysFromNow;
			if (Offset.Months != 0)
			    return PresetVariableDateTimes.VariableDateXMonthsFromNow;
			if (Offset.Years != 0)
			    return PresetVariableDateTimes.VariableDateXYearsFromNow;
			return PresetVariableDateTimes.VariableDateFixed;
		}

	    /// <summary>
	    /// Builds a value for a preset. xValue is used only by the "X units" presets, and fixedDate
	    /// only by the default branch. Minute and hour presets use Now as their base, while day,
	    /// month and year presets use Today.
	    /// </summary>
	    public static VariableDateTime FromPresetValue(PresetVariableDateTimes value, int xValue, System.DateTime fixedDate)
		{
			switch (value)
			{
                case PresetVariableDateTimes.VariableDateLastMinute:
                    // Each case creates a fresh DateTimeSpan, so values returned from here never
                    // share an offset object.
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Minutes = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateNextMinute:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Minutes = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateLastHour:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Hours = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateNextHour:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Hours = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateToday:
                    // Offset stays null and OffsetDirection keeps its default, which ToPresetValue
                    // maps back to VariableDateToday.
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today};
                case PresetVariableDateTimes.VariableDateYesterday:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Days = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateTomorrow:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Days = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateLastMonth:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Months = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateNextMonth:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Months = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateLastWeek:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Days = 7}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateNextWeek:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Days = 7}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateLastQuarter:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Months = 3}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateNextQuarter:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Months = 3}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateLastYear:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Years = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateNextYear:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Years = 1}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateXMinutesAgo:
                    // Round-tripping is not exact for some counts. For example, XMinutesAgo with
                    // xValue 1 builds Minutes = 1, which ToPresetValue reports as
                    // VariableDateLastMinute. Likewise, XDaysAgo with 7 comes back as LastWeek.
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Minutes = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateXMinutesFromNow:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Minutes = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateXHoursAgo:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Hours = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateXHoursFromNow:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Now, Offset = new DateTimeSpan{Hours = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateXDaysAgo:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Days = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateXDaysFromNow:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Days = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateXMonthsAgo:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Months = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateXMonthsFromNow:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Months = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                case PresetVariableDateTimes.VariableDateXYearsAgo:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Years = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Past};
                case PresetVariableDateTimes.VariableDateXYearsFromNow:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Today, Offset = new DateTimeSpan{Years = xValue}, OffsetDirection = VariableDateTimeLeaf.OffsetDirection.Future};
                // Covers VariableDateFixed and any value not listed above, producing a Fixed date
                // from the supplied fixedDate.
                default:
                    return new VariableDateTime{DateType = VariableDateTimeLeaf.VariableDateType.Fixed, FixedDate = fixedDate};
			}
		}

		/// <summary>
		/// Converts to an expression operand. Fixed values become a DateTimeLeaf holding FixedDate.
		/// All other kinds become a VariableDateTimeLeaf, so the date is evaluated later rather
		/// than now.
		/// </summary>
		public IOperand<System.DateTime> GetLeaf()
		{
		    if (DateType == VariableDateTimeLeaf.VariableDateType.Fixed)
		        return (DateTimeLeaf)FixedDate;
		    // FixedDate is not carried over, and the leaf receives the same Offset reference
		    // rather than a new span.
		    return new VariableDateTimeLeaf
		           {
		               Offset = Offset,
		               Direction = OffsetDirection,
		               DateType = DateType
		           };
		}

        /// <summary>
        /// Any DateTime converts to a Fixed value. Offset stays null and OffsetDirection keeps its
        /// default.
        /// </summary>
        public static implicit operator VariableDateTime(System.DateTime date)
		{
			return new VariableDateTime
			       {
			           FixedDate = date,
			           DateType = VariableDateTimeLeaf.VariableDateType.Fixed
			       };
		}

        /// <summary>
        /// Copies the three relative fields from the leaf. FixedDate stays at its default, so a
        /// leaf whose DateType is Fixed converts back to the default DateTime.
        /// </summary>
        public static implicit operator VariableDateTime(VariableDateTimeLeaf leaf)
		{
			return new VariableDateTime
			       {
			           DateType = leaf.DateType,
			           OffsetDirection = leaf.Direction,
			           Offset = leaf.Offset
			       };
		}

        /// <summary>
        /// Produces the concrete date at the moment of the call. Today and Now read the system
        /// clock, so converting the same value twice can give different results.
        /// </summary>
        public static implicit operator System.DateTime(VariableDateTime variableDateTime)
		{
		    // Any DateType other than Today, Now or Fixed keeps this default base, and the offset
		    // is then applied to default(DateTime).
		    System.DateTime baseDate = default(System.DateTime);
            if (variableDateTime.DateType == VariableDateTimeLeaf.VariableDateType.Today)
                baseDate = System.DateTime.Today;
            else if (variableDateTime.DateType == VariableDateTimeLeaf.VariableDateType.Now)
                baseDate = System.DateTime.Now;
            // Relative dates apply the offset through the DateTimeSpan operators. For example,
            // Today with Days = 1 and Past yields midnight of the previous day, and Now with Hours
            // = 2 and Future yields two hours ahead.
            if (variableDateTime.DateType != VariableDateTimeLeaf.VariableDateType.Fixed)
		    {
                if (variableDateTime.OffsetDirection == VariableDateTimeLeaf.OffsetDirection.Past)
                    return baseDate - variableDateTime.Offset;
                return baseDate + variableDateTime.Offset;
		    }
            // Only Fixed reaches this return, and it yields FixedDate unchanged, without
            // consulting Offset or OffsetDirection.
            return variableDateTime.FixedDate;
		}
	}
}
