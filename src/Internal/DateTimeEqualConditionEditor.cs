/*
 * Implements the "equal" filter condition for date/time fields. The editor copies an existing
 * condition into its Level and Value. The nested condition type turns that level and value into an
 * expression tree that compares the field with the value at the chosen granularity. Level is saved
 * and restored through its own property manager, after the base class state, in both a binary
 * stream form and a named persist form. Assigning a date-only data field sets the level to Day.
 */
using System.IO;
using SysaVo.WinForms;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
    internal class DateTimeEqualConditionEditor : TypedConditionCreator<DateTimeEqualConditionEditor.DateTimeEqualCondition>
    {
        public override string DisplayString
        {
            get { return Resources.FilterConditionEqual; }
        }

        /// <summary>
        /// Accepts the level-aware condition type first, then falls back to a plain equal condition
        /// on VariableDateTime. Any other condition returns false, which tells the caller this
        /// editor cannot take it. The plain fallback copies only Value and leaves the current Level
        /// untouched.
        /// </summary>
        protected override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
        {
            DateTimeEqualCondition c = (condition as DateTimeEqualCondition);
            if (c != null)
            {
                Level = c.Level;
                VariableDateTime value = c.Value;
                // A relative (non-fixed) value is set to Today at Day level and to Now at every
                // other level. For example, a relative value at Time level becomes Now, while the
                // same value at Day level becomes Today. Fixed values pass through unchanged.
                if (value.DateType != VariableDateTimeLeaf.VariableDateType.Fixed)
                    value.DateType = (Level == DateTimeLevel.Day) ? VariableDateTimeLeaf.VariableDateType.Today : VariableDateTimeLeaf.VariableDateType.Now;
                Value = value;
                return true;
            }
            else
            {
                // A plain equal condition carries no level, so the fallback can only copy Value.
                ConditionEditorBase.EqualFilteringCondition<VariableDateTime> plainCondition = (condition as ConditionEditorBase.EqualFilteringCondition<VariableDateTime>);

                if (plainCondition != null)
                {
                    Value = plainCondition.Value;
                    return true;
                }
                return false;
            }
        }

        #region A class derived from "EqualFilteringCondition<>"
        internal class DateTimeEqualCondition : ConditionEditorBase.EqualFilteringCondition<VariableDateTime>, IDateTimeFilteringCondition, ITypedTreeFieldFilteringCondition<VariableDateTime>
        {
            /// <summary>
            /// Index 0 of this array is the persisted name of Level. Save, Load and the property
            /// manager all address Level through this index.
            /// </summary>
            private static readonly string[] _names = new string[] {
                    "Level",
                };
            /// <summary>
            /// Tracks the set and dirty state of the single Level property, kept apart from the
            /// base class managers.
            /// </summary>
            private PropertyManager pm_props = new PropertyManager(_names, new int[] { 0 });
            private DateTimeLevel _level;

            protected override IOperand<bool> TreeProtected
            {
                get
                {
                    // Any Level not handled by a case below leaves this null.
                    IOperand<bool> res = null;
                    switch (Level)
                    {
                        // Compares only the month number, so a value in March matches every March
                        // date in any year.
                        case DateTimeLevel.MonthOfYear:
                            NumericEqual monthEqual = new NumericEqual();
                            DateTimeMonthOfYear monthPart = new DateTimeMonthOfYear();
                            // FieldLeaf must be a DateTimeLeaf. Otherwise this cast throws
                            // InvalidCastException, and the same holds in each case that casts it.
                            monthPart.Operand = (DateTimeLeaf)FieldLeaf;
                            monthEqual.LeftHandOperand = monthPart;
                            monthEqual.RightHandOperand = new NumericLeaf() { Value = Value.Month };

                            res = monthEqual;
                            break;

                        case DateTimeLevel.DayOfMonth:
                            NumericEqual dayEqual = new NumericEqual();
                            DateTimeDayOfMonth dayPart = new DateTimeDayOfMonth();
                            dayPart.Operand = (DateTimeLeaf)FieldLeaf;
                            dayEqual.LeftHandOperand = dayPart;
                            dayEqual.RightHandOperand = new NumericLeaf() { Value = Value.Day };

                            res = dayEqual;
                            break;

                        case DateTimeLevel.Time:
                            // Unlike the other cases, this builds its operand from DataField
                            // rather than FieldLeaf. It compares only the time of day on both
                            // sides, so any date at the same clock time matches.
                            res = new DateTimeEqual(new TimeOfDate((DateTimeDataField)DataField), new TimeOfDate(Value.GetLeaf()));
                            break;

                        // Compares only the year number, so a value of 2021-03-15 matches every
                        // date in 2021.
                        case DateTimeLevel.Year:
                            NumericEqual yearEqual = new NumericEqual();
                            DateTimeYear yearPart = new DateTimeYear();
                            yearPart.Operand = (DateTimeLeaf)FieldLeaf;
                            yearEqual.LeftHandOperand = yearPart;
                            yearEqual.RightHandOperand = new NumericLeaf() { Value = Value.Year };

                            res = yearEqual;
                            break;

                        // Compares the full date and time, with no part extracted.
                        case DateTimeLevel.ExactTime:
                            DateTimeEqual exactEqual = new DateTimeEqual();
                            exactEqual.LeftHandOperand = (DateTimeLeaf)FieldLeaf;
                            exactEqual.RightHandOperand = Value.GetLeaf();

                            res = exactEqual;
                            break;

                        // Combines month equality and year equality with And. For example, a value
                        // of 2021-03-15 matches any date in March 2021 but not March 2020.
                        case DateTimeLevel.MonthAndYear:
                            And monthAndYear = new And();
                            NumericEqual bothMonthEqual = new NumericEqual();
                            DateTimeMonthOfYear bothMonthPart = new DateTimeMonthOfYear();
                            bothMonthPart.Operand = (DateTimeLeaf)FieldLeaf;
                            bothMonthEqual.LeftHandOperand = bothMonthPart;
                            bothMonthEqual.RightHandOperand = new NumericLeaf() { Value = Value.Month };
                            monthAndYear.LeftHandOperand = bothMonthEqual;

                            NumericEqual bothYearEqual = new NumericEqual();
                            DateTimeYear bothYearPart = new DateTimeYear();
                            bothYearPart.Operand = (DateTimeLeaf)FieldLeaf;
                            bothYearEqual.LeftHandOperand = bothYearPart;
                            bothYearEqual.RightHandOperand = new NumericLeaf() { Value = Value.Year };
                            monthAndYear.RightHandOperand = bothYearEqual;

                            res = monthAndYear;
                            break;

                        // DateTimeSameDay is given the whole field and value leaves, not extracted
                        // parts.
                        case DateTimeLevel.Day:
                            DateTimeSameDay sameDay = new DateTimeSameDay();
                            sameDay.LeftHandOperand = (DateTimeLeaf)FieldLeaf;
                            sameDay.RightHandOperand = Value.GetLeaf();

                            res = sameDay;
                            break;
                    }
                    return res;
                }
            }

            /// <summary>
            /// Always false: the tree built above is complete, so no field and value leaves are added.
            /// </summary>
            protected override bool ShowAddChildLeaves
            {
                get { return false; }
            }

            /// <summary>
            /// Writes the Level state first, then lets the base class write from the next index
            /// with a count of zero. RestorePropertyManagers must read in exactly this order.
            /// </summary>
            protected override void ResolveNestedProperties(BinaryWriter writer, int firstPropertyIndex, int propertyCount, bool saveValuesNotInitialized, out bool anythingSet, out bool anythingDirty)
            {
                pm_props.SaveState(writer, firstPropertyIndex, propertyCount);
                base.ResolveNestedProperties(writer, firstPropertyIndex + 1, 0, saveValuesNotInitialized, out anythingSet, out anythingDirty);

                // Merges Level's flags into the results reported by the base class.
                anythingSet |= pm_props.IsAnySet;
                anythingDirty |= pm_props.IsAnyDirty;
            }

            protected override void RestorePropertyManagers(BinaryReader reader, int firstPropertyIndex, int propertyCount, bool loadValuesNotInitialized)
            {
                pm_props.RestoreFromState(reader, firstPropertyIndex, propertyCount);
                // Must mirror ResolveNestedProperties: same starting index and count, or the restored
                // stream falls out of step.
                base.RestorePropertyManagers(reader, firstPropertyIndex + 1, 0, loadValuesNotInitialized);
            }

            /// <summary>
            /// The base state and this condition's own manager are reset together, so neither keeps
            /// stale dirty flags.
            /// </summary>
            protected override void ResetDirty()
            {
                base.ResetDirty();
                pm_props.ResetDirty();
            }

            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                pm_props.MakeSetDirty();
            }

            /// <summary>
            /// The write order is base, then manager, then Level, which is stored as a ulong under
            /// its name. Load reads in the same sequence.
            /// </summary>
            protected override void Save(IPersistWriter writer)
            {
                base.Save(writer);

                pm_props.Save(writer);

                writer.WriteEnum(_names[0], (ulong)Level, typeof(DateTimeLevel));
            }

            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);

                pm_props.Load(reader);

                // True when the reader's style lacks ApplyProperties, that is, when this is a full
                // load rather than an applied property set.
                bool loadValuesNotSet = ((reader.Style & PersistStyle.ApplyProperties) == 0);
                bool levelRead = false;

                // Level is read only when the property manager reports that index 0 was
                // serialized.
                if (pm_props.ShouldSerialize(reader, 0))
                {
                    DateTimeLevel level = (DateTimeLevel)reader.ReadEnum(_names[0], typeof(DateTimeLevel), out levelRead);
                    if (levelRead)
                        Level = level;
                }

                // On a full load with no stored level, Level falls back to ExactTime. When
                // properties are only being applied, the current level is kept.
                if (loadValuesNotSet && !levelRead)
                    Level = DateTimeLevel.ExactTime;
            }

            public DateTimeLevel Level
            {
                get { return _level; }
                set { _level = value; }
            }

            public override DataField DataField
            {
                get
                {
                    return base.DataField;
                }
                set
                {
                    base.DataField = value;

                    // The base setter runs before this cast, so the value must be a non-null
                    // DateTimeDataField for the ContentType check to succeed. Any other content
                    // type leaves Level as it was.
                    DateTimeDataField dataField = (DateTimeDataField)value;
                    if (dataField.ContentType == DateTimeDataField.DateTimeContent.Date)
                        Level = DateTimeLevel.Day;
                }
            }

            private static class Defaults
            {
                public const int InitialValue = 0;
            }
        }
        #endregion
    }
}
