/*
 * Builds a boolean expression tree that tests whether a date-time field is at or before a chosen
 * value, at the granularity given by Level, and persists Level alongside the inherited condition
 * state. The nested condition maps each of seven levels to its own operand tree. A one-property
 * PropertyManager backend tracks Level's set and dirty state, and it is saved and restored just
 * ahead of the base class's nested managers in both the binary and the named formats. The outer
 * editor copies the level and value from an existing condition into itself.
 */
using System;
using System.ComponentModel;
using System.IO;
using SysaVo.WinForms;
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	internal partial class LessThanEqualConditionEditor3 : TypedConditionCreator<LessThanEqualConditionEditor3.DateTimeLessThanEqualCondition>
	{
		internal partial class DateTimeLessThanEqualCondition : ConditionEditorBase.LessThanOrEqualCondition<VariableDateTime>, IDateTimeFilteringCondition, ITypedTreeFieldFilteringCondition<VariableDateTime>, ITreeFieldFilteringCondition, ITreeFilteringCondition, IFilteringCondition, IPropertyManagerContainer
		{
			protected override IOperand<bool> TreeProtected
			{
				get
				{
					// preResult stays null when Level matches none of the cases, so the getter
					// then returns null.
					IOperand<bool> preResult = null;
					switch (Level)
					{
						case DateTimeLevel.ExactTime:
						{
							var dateTimeLessThanEqual = new DateTimeLessThanEqual();
							// FieldLeaf must hold a DateTimeLeaf, or this cast throws; the other
							// field-based branches rely on the same cast.
							dateTimeLessThanEqual.LeftHandOperand = (DateTimeLeaf)FieldLeaf;
							dateTimeLessThanEqual.RightHandOperand = Value.GetLeaf();
							preResult = dateTimeLessThanEqual;
							break;
						}
						// The year must be at most the value's year, and the month at most its
						// month unless the year is earlier, giving a chronological comparison.
						case DateTimeLevel.MonthAndYear:
						{
							var and = new And();
							var monthOfYearLessThanEqual = new NumericLessThanEqual();
							var monthOfYear = new DateTimeMonthOfYear();
							monthOfYear.Operand = (DateTimeLeaf)FieldLeaf;
							monthOfYearLessThanEqual.LeftHandOperand = monthOfYear;
							var monthOfYearLeafRight = new NumericLeaf();
							monthOfYearLeafRight.Value = Value.Month;
							monthOfYearLessThanEqual.RightHandOperand = monthOfYearLeafRight;
							// The Or lets an earlier year override the month test; e.g. for March
							// 2021, November 2020 passes (2020 < 2021 and 2020 <= 2021), while
							// November 2021 fails (11 > 3 and 2021 is not < 2021).
							and.LeftHandOperand = new Or(monthOfYearLessThanEqual, new NumericLessThan(new DateTimeYear((DateTimeLeaf)FieldLeaf), new NumericLeaf { Value = Value.Year }));
							var yearLessThanEqual = new NumericLessThanEqual();
							var year = new DateTimeYear();
							year.Operand = (DateTimeLeaf)FieldLeaf;
							yearLessThanEqual.LeftHandOperand = year;
							var yearLeafRight = new NumericLeaf();
							yearLeafRight.Value = Value.Year;
							yearLessThanEqual.RightHandOperand = yearLeafRight;
							and.RightHandOperand = yearLessThanEqual;
							preResult = and;
							break;
						}
						case DateTimeLevel.DayOfMonth:
						{
							// Only the day number is compared, with month and year ignored; e.g. a
							// value on the 15th admits the 3rd of any month but not the 20th.
							var dayOfMonthLessThanEqual = new NumericLessThanEqual();
							var day = new DateTimeDayOfMonth();
							day.Operand = (DateTimeLeaf)FieldLeaf;
							dayOfMonthLessThanEqual.LeftHandOperand = day;
							var dayLeafRight = new NumericLeaf();
							dayLeafRight.Value = Value.Day;
							dayOfMonthLessThanEqual.RightHandOperand = dayLeafRight;
							preResult = dayOfMonthLessThanEqual;
							break;
						}
						case DateTimeLevel.Time:
						{
							var timeLessThanEqual = new DateTimeLessThanEqual();
							// Both sides are wrapped in TimeOfDate, and the left side is built
							// from DataField cast to DateTimeDataField rather than from FieldLeaf.
							timeLessThanEqual.LeftHandOperand = new TimeOfDate((DateTimeDataField)DataField);
							timeLessThanEqual.RightHandOperand = new TimeOfDate(Value.GetLeaf());
							preResult = timeLessThanEqual;
							break;
						}
						case DateTimeLevel.Day:
						{
							var lessThanEqual = new DateTimeLessThanEqual();
							lessThanEqual.LeftHandOperand = (DateTimeLeaf)FieldLeaf;
							IOperand<DateTime> rightHandOperand;
							if (Value.DateType != VariableDateTimeLeaf.VariableDateType.Fixed)
								rightHandOperand = Value.GetLeaf();
							else
							{
								var leaf = new DateTimeLeaf();
								// For a fixed value, compares with the last moment of its day, so the
								// whole chosen day passes; e.g. 2020-03-15 14:30 becomes
								// 2020-03-15 23:59:59.9999999. Non-fixed values pass through unchanged.
								leaf.Value = ((DateTime) Value).Date.AddDays(1).AddTicks(-1);
								rightHandOperand = leaf;
							}
							lessThanEqual.RightHandOperand = rightHandOperand;
							preResult = lessThanEqual;
							break;
						}
						case DateTimeLevel.Year:
						{
							// Only year numbers are compared; e.g. a value in 2021 admits any date
							// in 2021 or earlier.
							var yearLessThanEqual = new NumericLessThanEqual();
							var year = new DateTimeYear();
							year.Operand = (DateTimeLeaf)FieldLeaf;
							yearLessThanEqual.LeftHandOperand = year;
							var yearLeafRight = new NumericLeaf();
							yearLeafRight.Value = Value.Year;
							yearLessThanEqual.RightHandOperand = yearLeafRight;
							preResult = yearLessThanEqual;
							break;
						}
						case DateTimeLevel.MonthOfYear:
						{
							// Only the month number is compared, across all years; e.g. a March
							// value admits January through March of any year.
							var monthOfYearLessThanEqual = new NumericLessThanEqual();
							var monthOfYear = new DateTimeMonthOfYear();
							monthOfYear.Operand = (DateTimeLeaf)FieldLeaf;
							monthOfYearLessThanEqual.LeftHandOperand = monthOfYear;
							var monthOfYearLeafRight = new NumericLeaf();
							monthOfYearLeafRight.Value = Value.Month;
							monthOfYearLessThanEqual.RightHandOperand = monthOfYearLeafRight;
							preResult = monthOfYearLessThanEqual;
							break;
						}
					}
					return preResult;
				}
			}

			protected override bool ShowAddChildLeaves => false;

			public override DataField DataField
			{
				get => base.DataField;
				set
				{
					// The base property is stored before the cast, so a field that is not a
					// DateTimeDataField is already assigned when the cast throws. Date-only
					// content forces Level to Day, and any other content leaves Level unchanged.
					base.DataField = value;
					var df = (DateTimeDataField)value;
					if (df.ContentType == DateTimeDataField.DateTimeContent.Date)
						Level = DateTimeLevel.Day;
				}
			}

			/// <summary>
			/// The explicit interface member reads and writes the same field as the public Level
			/// property.
			/// </summary>
			DateTimeLevel IDateTimeFilteringCondition.Level
			{
				get => level;
				set => level = value;
			}

			protected override void ResolveNestedProperties(BinaryWriter writer, int literalsInUse, int groupInfosInUse, bool saveSet,
				out bool containsAnySet, out bool containsAnyDirty)
			{
				backend.SaveState(writer, literalsInUse, groupInfosInUse);
				// Nested managers are written one literal slot deeper than this condition's own
				// backend, and RestorePropertyManagers must read them at the same offset, so keep the two in
				// step.
				base.ResolveNestedProperties(writer, literalsInUse + 1, 0, saveSet, out containsAnySet,
					out containsAnyDirty);
				// The backend flags are OR-ed into the values reported by the base, so the
				// condition counts as set or dirty if either source is.
				containsAnySet |= backend.IsAnySet;
				containsAnyDirty |= backend.IsAnyDirty;
			}

			protected override void RestorePropertyManagers(BinaryReader reader, int literalsInUse, int groupInfosInUse,
				bool restoreAllToLoaded)
			{
				// Restore reads in the same order ResolveNestedProperties wrote: backend first, then nested
				// managers at literalsInUse + 1.
				backend.RestoreFromState(reader, literalsInUse, groupInfosInUse);
				base.RestorePropertyManagers(reader, literalsInUse + 1, 0, restoreAllToLoaded);
			}

			protected override void ResetDirty()
			{
				// The base is reset before the backend, matching the order used in MakeSetDirty.
				base.ResetDirty();
				backend.ResetDirty();
			}

			protected override void MakeSetDirty()
			{
				base.MakeSetDirty();
				backend.MakeSetDirty();
			}

			protected override void Save(IPersistWriter writer)
			{
				base.Save(writer);
				backend.Save(writer);
				// Save writes base, backend, then Level, and Load reads in that same order.
				writer.WriteEnum("Level", (ulong)Level, typeof(DateTimeLevel));
			}

			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);
				backend.Load(reader);
				// When bit 0 of reader.Style is clear, a Level absent from the input falls back to
				// ExactTime.
				bool resetUnloaded = ((int)reader.Style & 1) == 0;
				bool loaded = false;
				// Level is read only when the backend reports that its slot 0 should be
				// serialized. Otherwise loaded stays false.
				if (backend.ShouldSerialize(reader, 0))
				{
					var loadedLevel = (DateTimeLevel)reader.ReadEnum("Level", typeof(DateTimeLevel), out loaded);
					if (loaded)
						Level = loadedLevel;
				}

				if (resetUnloaded && !loaded)
					Level = DateTimeLevel.ExactTime;
			}

			public DateTimeLessThanEqualCondition()
			{
				// The backend tracks the single name in pers, "Level", with one int slot. It
				// relies on the static constructor having filled pers first.
				backend = new PropertyManager(pers, new int[1]);
			}

			public DateTimeLevel Level
			{
				get => level;
				set => level = value;
			}

			private PropertyManager backend;
			private static string[] pers;
			private DateTimeLevel level;

			static DateTimeLessThanEqualCondition()
			{
				// The runtime runs the static constructor before the first instance is created, so
				// pers is set before any backend is built.
				pers = new[] { "Level" };
			}
		}

		public override string DisplayString => Resources.FilterConditionLessThanEqual;

		/// <summary>
		/// A matching nested condition supplies both its level and its value. A plain DateTime
		/// less-or-equal condition supplies only its value and leaves the current level as it is.
		/// Any other condition returns false.
		/// </summary>
		protected override bool SetConditionProtected(ITreeFieldFilteringCondition fc)
		{
			DateTimeLessThanEqualCondition dtm = fc as DateTimeLessThanEqualCondition;
			if (dtm != null)
			{
				SetLevel(dtm.Level);
				SetValue(dtm.Value);
				return true;
			}

			ConditionEditorBase.LessThanOrEqualCondition<DateTime> condition = fc as ConditionEditorBase.LessThanOrEqualCondition<DateTime>;
			if (condition != null)
			{
				// The DateTime value is cast to VariableDateTime, which relies on a conversion
				// defined for that type.
				SetValue((VariableDateTime)condition.Value);
				return true;
			}

			return false;
		}
	}
}
