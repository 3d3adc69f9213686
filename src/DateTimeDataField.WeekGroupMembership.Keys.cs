/*
 * Groups DateTime values by week of the month by turning each date into an integer key. The key is
 * a week term plus a month term and a year term, and either of the last two is dropped when it is
 * merged away. GetKeyFromValue computes the key in code, and CreateDateOperand builds the same sum
 * as an expression tree for GetGroupExpression and CreateFilterConditionInternal, so grouping and
 * filtering match keys computed in code. The MergeMonths and MergeYears flags live in property
 * manager slots 0 and 1. Save, load, restore and dirty tracking handle this class's property
 * manager together with the base class's.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data
{
    /// <summary>Encapsulates a named data field that contains values of the <see cref="DateTime"/> type.</summary>
    public sealed partial class DateTimeDataField : DataField, IPropertyManagerContainer
    {
        /// <summary>Encapsulates the group-by functionality of <see cref="DateTimeDataField"/> where rows are
        /// grouped by the week of the month.</summary>
        /// <remarks>Weeks of different months can be merged (see <see cref="MergeMonths"/>), and so can
        /// months of different years (see <see cref="MergeYears"/>).</remarks>
        public sealed partial class WeekGroupMembership : DataField.EqualKeyGrouping<int, DateTime>,
            IPropertyManagerContainer
        {
            // A month holds up to 6 culture weeks, so weeks and months get room of their own and
            // keys of different weeks, months and years never meet.
            private const int MonthKeyFactor = 10;
            /// <summary>
            /// Months 1 to 12 times 10 give at most 120, and adding a week of at most 6 gives 126,
            /// which is below 130; so a year step of 130 keeps the month and week terms of one year
            /// from reaching into the next.
            /// </summary>
            private const int YearKeyFactor = 13 * MonthKeyFactor;
            /// <summary>
            /// Index 1 ("Name") supplies the default title and, with index 2 ("FullName"), is added
            /// to the macro list in GetMacros.
            /// </summary>
            private static readonly string[] KnownMacroNames = new string[] { "Key", "Name", "FullName" };

            /// <summary>
            /// Backing field for MergeYears, tracked in property manager slot 1; slot 0 tracks
            /// mergeMonths.
            /// </summary>
            private bool mergeYears;
            private bool mergeMonths;

            #region Groupby Implementation

            #region Group Definition Initialization

            private PropertyManager.ContainerCollection GetContainerCollection()
            {
                return null;
            }

            /// <summary>Saves the state of the property managers in this class and its parent.</summary>
            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index,
                bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                // This class's state is written at the given level and index before the base class
                // writes at level + 1, index 0; RestorePropertyManagers reads in the same order,
                // so the two must stay in step.
                propertyManager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations,
                    out isAnyPropertySet, out isAnyPropertyDirty);
                // The out flags come from the base call and are then ORed with this manager's
                // flags, so either level being set or dirty reports true.
                isAnyPropertySet |= propertyManager.IsAnySet;
                isAnyPropertyDirty |= propertyManager.IsAnyDirty;
            }

            /// <summary>Restores the property managers in this class and its parent from the given
            /// <paramref name="savedPropertyManagers"/>.</summary>
            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index,
                bool reverseOperations)
            {
                // Restores in the same order that ResolveNestedProperties saved: own slots first,
                // then the base at the next level.
                propertyManager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
            }

            protected override void ResetDirty()
            {
                base.ResetDirty();
                propertyManager.ResetDirty();
            }

            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                propertyManager.MakeSetDirty();
            }

            #endregion
            #region Save and Load

            #region Save

            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                base.Save(writer);
                propertyManager.Save(writer);
                // Each flag is written only when its slot should be serialized; slot 0 is
                // MergeMonths and slot 1 is MergeYears, matching Load.
                if (propertyManager.ShouldSerialize(writer, 0))
                    writer.Write("MergeMonths", mergeMonths);
                if (propertyManager.ShouldSerialize(writer, 1))
                    writer.Write("MergeYears", mergeYears);
            }

            /// <summary>Loads the object state from <paramref name="reader"/>.</summary>
            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);
                propertyManager.Load(reader);
                // In a full load, a property missing from the stream is reset to its default of
                // false. When properties are applied, the current value is kept.
                bool defaultIsSet = (reader.Style & PersistStyle.ApplyProperties) == 0;
                // valueIsSet starts false so that, when slot 0 is not serialized at all, a full
                // load still falls through to the reset below.
                bool value, valueIsSet = false;

                if (propertyManager.ShouldSerialize(reader, 0))
                {
                    // Fallback passed by ref; it is stored only when Read reports the property was
                    // found.
                    value = false;
                    valueIsSet = reader.Read("MergeMonths", ref value);
                    if (valueIsSet)
                        mergeMonths = propertyManager.Set(value, 0);
                }
                if (defaultIsSet && !valueIsSet)
                    ResetMergeMonths();

                // Cleared again so a MergeMonths value found above cannot stop MergeYears from
                // being reset when it is absent.
                valueIsSet = false;
                if (propertyManager.ShouldSerialize(reader, 1))
                {
                    value = false;
                    valueIsSet = reader.Read("MergeYears", ref value);
                    if (valueIsSet)
                        mergeYears = propertyManager.Set(value, 1);
                }
                if (defaultIsSet && !valueIsSet)
                    ResetMergeYears();
            }

            #endregion
            #region Properties

            /// <summary>
            /// Follows the ShouldSerialize naming pattern that component-model serialization finds
            /// by reflection; true only when slot 0 has been set.
            /// </summary>
            private bool ShouldSerializeMergeMonths()
            {
                return propertyManager.IsSet(0);
            }

            /// <summary>Clears the value of the property <see cref="MergeMonths"/> and resets it to its default
            /// value.</summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetMergeMonths()
            {
                // Reset returns the default false, which is stored so the field and slot 0 agree.
                mergeMonths = propertyManager.Reset<bool>(0, false);
            }

            private bool ShouldSerializeMergeYears()
            {
                return propertyManager.IsSet(1);
            }

            /// <summary>Clears the value of the property <see cref="MergeYears"/> and resets it to its default
            /// value.</summary>
            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetMergeYears()
            {
                mergeYears = propertyManager.Reset<bool>(1, false);
            }

            #endregion

            #endregion
            #region Basic Logic

            /// <summary>
            /// Each definition gets its own clone of the expander, not the shared instance passed
            /// in; parsing is requested on the shared expander before cloning.
            /// </summary>
            private WeekGroupDefinition CreateGroupDefinition(int? key, SortDirection sortDirection,
                FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                formatStringExpander.ParseXmlIfNeeded();
                formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
                return new WeekGroupDefinition(this, key, formatStringExpander, dataFields, this);
            }

            #endregion

            #region Group as Data Field helpers

            /// <summary>
            /// Builds week + month*10 + year*130 as an expression, leaving out the month or year
            /// term when it is merged, so evaluated keys equal GetKeyFromValue for the same date.
            /// The year term ends up outermost: (year*130) + ((month*10) + week).
            /// </summary>
            private IOperand<double> CreateDateOperand(LeafOperand<DateTime, DateTimeDataField>.LeafValue value)
            {
                IOperand<double> result = new DateTimeWeekOfMonth { Operand = new DateTimeLeaf { Value = value } };
                // The month term is added unless months are merged, as in GetKeyFromValue.
                if (!MergeMonths)
                    result = new Addition
                    {
                        LeftHandOperand = new Multiplication {
                            LeftHandOperand = new DateTimeMonthOfYear {
                                Operand = new DateTimeLeaf { Value = value }
                            },
                            RightHandOperand = (NumericLeaf)(double)MonthKeyFactor
                        },
                        RightHandOperand = result
                    };
                if (!MergeYears)
                    result = new Addition
                    {
                        LeftHandOperand = new Multiplication {
                            LeftHandOperand = new DateTimeYear {
                                Operand = new DateTimeLeaf { Value = value }
                            },
                            RightHandOperand = (NumericLeaf)(double)YearKeyFactor
                        },
                        RightHandOperand = result
                    };
                return result;
            }

            /// <summary>
            /// Uses the current culture's calendar at call time, so the keys for the same date can
            /// differ between cultures.
            /// </summary>
            private static int GetWeekOfMonth(DateTime date)
            {
                return DateTimeWeekOfMonth.GetWeekOfMonth(CultureInfo.CurrentCulture.Calendar, date);
            }

            protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields,
                SortDirection sortDirection, out bool supported)
            {
                // The test compares the field with a null leaf; its true branch covers rows whose
                // value is null.
                NumericCondition condition = new NumericCondition {
                    TestCondition = new DateTimeEqual {
                        LeftHandOperand = new DateTimeLeaf {
                            Value = (DateTimeDataField)DataField
                        },
                        RightHandOperand = new DateTimeLeaf {
                            Value = null
                        }
                    }
                };
                // A null row is keyed like a real date only when the field treats null as a stated
                // value; otherwise its key is null and it forms its own group.
                if (DataField.NullUsage == NullUsage.AssumeValue && DataField.NullValue != null)
                {
                    DateTime? nullValue = ConversionFunction(DataField.NullValue);
                    // If the stored null value does not convert to a date, the operand stays null
                    // and the key expression is built over a null leaf.
                    LeafOperand<DateTime, DateTimeDataField>.LeafValue nullOperand = null;
                    if (nullValue.HasValue)
                        nullOperand = nullValue.Value;
                    condition.TrueExpression = CreateDateOperand(nullOperand);
                }
                else
                    condition.TrueExpression = new NumericLeaf { Value = null };
                condition.FalseExpression = CreateDateOperand((DateTimeDataField)DataField);
                supported = true;
                return new TreeGroupingExpression { Tree = condition };
            }

            protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
            {
                // The left field's key is computed per row as an expression, while the right value
                // is turned into a constant key once and compared with it.
                return new NumericEqual(CreateDateOperand((DateTimeDataField)((DateTimeLeaf)left).DataField),
                    new NumericLeaf { Value = (int)GetKeyFromValue(right.Value).Value });
            }

            /// <summary>
            /// Key is the week of the month, from 1, with month and year terms added unless merged.
            /// Week of month = week of year of the date minus week of year of the 1st of its month,
            /// plus 1, using the current culture's calendar, week rule and first day of week.
            /// Example: with neither merge set, a date in week 2 of March 2024 gives 2024*130 + 3*10
            /// + 2 = 263152.
            /// </summary>
            protected override int? GetKeyFromValue(DateTime value)
            {
                int result = 0;
                // With both flags set the key is just the week, 1 to 6, so week 2 of every month
                // of every year falls into one group.
                if (MergeYears)
                {
                    if (MergeMonths)
                        result += GetWeekOfMonth(value);
                    else
                    {
                        // MergeYears only: week 2 of March in any year gives 3*10 + 2 = 32.
                        result += value.Month * MonthKeyFactor;
                        result += GetWeekOfMonth(value);
                    }
                }
                else
                {
                    result += value.Year * YearKeyFactor;
                    // MergeMonths only: week 2 of any month of 2024 gives 2024*130 + 2 = 263122.
                    if (MergeMonths)
                        result += GetWeekOfMonth(value);
                    else
                    {
                        result += value.Month * MonthKeyFactor;
                        result += GetWeekOfMonth(value);
                    }
                }
                return result;
            }

            /// <summary>
            /// Gives "{Name}", so the title expands the Name macro unless another title is set.
            /// </summary>
            protected override string DefaultTitle { get { return "{" + KnownMacroNames[1] + "}"; } }

            protected override GroupDefinition CreateGroupFromKey(int? key, SortDirection sortDirection,
                FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                // Unlike CreateGroupFromValue, this passes only the key: no value or merge flags
                // are set on the definition.
                return CreateGroupDefinition(key, sortDirection, formatStringExpander, dataFields);
            }

            protected override GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection,
                FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                int? key;
                WeekGroupDefinition result;
                // value arrives as object; a value that is not a DateTime reaches SetValue as null
                // through the as cast.
                key = GetKeyFromValue(value);
                result = CreateGroupDefinition(key, sortDirection, formatStringExpander, dataFields);
                result.SetValue(value as DateTime?);
                // The current merge flags are handed to the definition along with the value, since
                // the key alone does not show which terms it contains.
                result.SetMergeYears(MergeYears);
                result.SetMergeMonths(MergeMonths);
                return result;
            }

            protected override ICollection<string> GetMacros()
            {
                ICollection<string> result = base.GetMacros();
                // Adds "Name" and "FullName" to whatever macros the base grouping already
                // provides.
                result.Add(KnownMacroNames[1]); result.Add(KnownMacroNames[2]);
                return result;
            }

            #endregion

            #endregion
        }

        private partial class DateTimeGroupDefinition : DataField.GroupDefinition
        {
            protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item,
                FormatStringExpander.Token token, CultureInfo culture)
            {
                // Only the Key token is handled here; for any other token the item is left as it
                // was.
                if (token.Value == "Key")
                {
                    if (item == null)
                        item = new FormatStringExpander.TextItem();
                    // A group whose key is null renders the NullGroupTitle resource text instead
                    // of a formatted key.
                    item.Value = Key.HasValue ? ExpandFormat(Key) : Resources.NullGroupTitle;
                }
            }
        }
    }
}
