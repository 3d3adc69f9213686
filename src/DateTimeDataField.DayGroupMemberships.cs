namespace SysaVo.WinForms.Data
{
    using System;
    using SysaVo.WinForms.Internal;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using SysaVo.WinForms.Data.Expressions;
    using SysaVo.WinForms.Data.Internal;

    /// <summary>
    /// Represents a single field in a <see cref="DataSource">data source.</see> where each 
    /// row's corresponding data value is <see cref="System.DateTime"/>.
    /// </summary>
    /// <seealso cref="DataField"/>
    /// <seealso cref="NumericDataField"/>
    public sealed partial class DateTimeDataField : DataField, IPropertyManagerContainer
    {
        /// <summary>
        /// Defines a grouping algorithm consisting of grouping by the day of month.
        /// Any values considered to be "Null" are grouped together into a "Null Values" group.
        /// </summary>
        /// <seealso cref="DataField.EqualKeyGrouping{TKey}"/>
        public sealed class DayOfMonthGroupMembership : EqualKeyGrouping<int, DateTime>
        {
            /// <summary>
            /// Generates a <see cref="IGroupingExpression"/> based on the logical XML equivalent
            /// of the grouping details. When <paramref name="supported"/> has the value
            /// <c>false</c>, the returned value is ignored.
            /// </summary>
            /// <returns>An expression capable of evaluating the grouping logic of the derived class.</returns>
            /// <param name="dataFields">The <see cref="DataField"/>s to examine for
            /// grouping.</param>
            /// <param name="sortDirection">The sort direction specifier for sorting items
            /// belonging to each defined group.</param>
            /// <param name="supported">Where to store the fact that this manner of grouping
            /// is supported within expressions.</param>
            /// <remarks>
            /// When overridden in a derived class, this method should construct an
            /// expression capable of duplicating the client-side grouping
            /// logic of the derived class in a non-windows environment, and
            /// store <c>true</c> in the supported parameter.
            /// <para/>
            /// If the grouping logic is not supported by XML expressions within the derived class,
            /// this method should store <c>false</c> in the supported parameter.  In this case
            /// the construction of the expression and the return value of the function are each
            /// mandatory but may be returned as <c>null</c>, since they will be ignored.
            /// </remarks>
            protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
            {
                // The test sends null field values to TrueExpression and every other row to the
                // day-of-month of the field value.
                var tree = new TreeGroupingExpression()
                {
                    Tree = new NumericCondition()
                    {
                        TestCondition =
                            new DateTimeEqual()
                            {
                                LeftHandOperand = new DateTimeLeaf { Value = (DateTimeDataField)DataField },
                                RightHandOperand = new DateTimeLeaf { Value = null }
                            },
                        FalseExpression =
                            new DateTimeDayOfMonth()
                            {
                                Operand = (IOperand<DateTime>)((IDataFieldEx)DataField).CreateLeafOperand()
                            }
                    }
                };

                // When nulls are not replaced by an assumed value, null rows get a null key, which
                // keeps them together in the null-values group. With AssumeValue and a non-null
                // NullValue, null rows take the day of month of that value and join its group.
                if (DataField.NullUsage != NullUsage.AssumeValue || DataField.NullValue == null)
                {
                    ((NumericCondition)tree.Tree).TrueExpression =
                        new NumericLeaf() { Value = null };
                }
                else if (DataField.NullValue != null)
                {
                    ((NumericCondition)tree.Tree).TrueExpression =
                        new DateTimeDayOfMonth()
                        {
                            Operand = new DateTimeLeaf()
                            {
                                Value = ConversionFunction(DataField.NullValue)
                            }
                        };
                }

                // Day-of-month grouping can always be expressed, so supported is set to true
                // unconditionally.
                supported = true;
                return tree;
            }

            /// <summary>
            /// Generates an expression that represents an equality condition between the two
            /// given <paramref name="left"/> and <paramref name="right"/> parameters.
            /// </summary>
            /// <param name="left">
            /// An expression representing the left hand operand of the equality expression. This
            /// expression represents the values of the field being grouped.
            /// </param>
            /// <param name="right">
            /// An expression representing the right hand operand of the equality expression. 
            /// This expression contains the literal value from which the key is extracted.
            /// </param>
            /// <returns>
            /// An expression that represents the equality condition between the two supplied expressions.
            /// </returns>
            protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
            {
                // The field's day of month is compared as a number against the key taken from the
                // literal.
                IOperand<double> expr1 = new DateTimeDayOfMonth((DateTimeLeaf)left);
                // The key must be non-null here, because casting a null int? to int throws
                // InvalidOperationException.
                IOperand<double> expr2 = new NumericLeaf() { Value = (int)GetKeyFromValue(right.Value) };
                return new NumericEqual(expr1, expr2);
            }

            /// <summary>
            /// Performs an extraction of the appropriate key from the specified value.
            /// </summary>
            /// <param name="value">The value from which to extract the appropriate key.</param>
            /// <returns>The appropriate key for the given value.</returns>
            protected override int? GetKeyFromValue(DateTime value)
            {
                // Only the day number (1–31) counts, so 5 January and 5 March of any year share
                // key 5, and the time of day is ignored.
                return value.Day;
            }


            /// <summary>
            /// Creates a grouping from the given parameters.
            /// </summary>
            /// <param name="key">The key for the new grouping.</param>
            /// <param name="sortDirection">The sort direction for the new grouping.</param>
            /// <param name="formatStringExpander">
            /// The <see cref="FormatStringExpander"/> for the title of the new grouping.
            /// This parameter should not be used directly, but should be cloned to avoid
            /// conflicts between groups.
            /// </param>
            /// <param name="dataFields">
            /// The <see cref="DataFieldCollection"/> that contains the <see cref="DataField"/>
            /// being grouped.
            /// </param>
            /// <returns>A new <see cref=" DataField.GroupDefinition"/>.</returns>
            protected override GroupDefinition CreateGroupFromKey(int? key, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                // Each group receives its own clone of the expander, as the parameter contract
                // requires, so title state is never shared between groups.
                formatStringExpander.ParseXmlIfNeeded();
                formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
                return new DateTimeGroupDefinition(this, key, formatStringExpander, dataFields, this);
            }

            /// <summary>
            /// Gets the default value of the title given to groups created by this algorithm.
            /// This will be used unless a name is assigned.
            /// </summary>
            /// <seealso cref="DataField.EqualKeyGrouping{TKey}.CreateGroupFromKey(TKey, SortDirection, FormatStringExpander, DataFieldCollection)"/>
            /// <seealso cref="Title"/>
            /// <seealso cref="Name"/>
            protected override string DefaultTitle
            {
                // Titles show the bare day number from the key, for example "5".
                get { return "{Key}"; }
            }
        }

        /// <summary>
        /// Defines a grouping algorithm consisting of grouping by the day of week.
        /// Null <see cref="DateTime"/> values are grouped together into a "Null Values" group.
        /// </summary>
        /// <seealso cref="DataField.EqualKeyGrouping{TKey}"/>
        public sealed class DayOfWeekGroupMembership : EqualKeyGrouping<int, DateTime>
        {
            /// <summary>
            /// Creates a grouping with the given key.
            /// </summary>
            /// <param name="key">The key of the grouping to create.</param>
            /// <param name="sortDirection">The <see cref="SortDirection"/> of the grouping.</param>
            /// <param name="formatStringExpander">The <see cref="FormatStringExpander"/> used to generate the title of the grouping.</param>
            /// <param name="dataFields">The <see cref="DataFieldCollection"/> containing the <see cref="DataField"/> that holds this algorithm.</param>
            /// <returns>A grouping with the given key.</returns>
            private DayOfWeekMembership CreateMembership(int? key, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                // As in the day-of-month grouping, every membership gets a separate clone of the
                // expander.
                formatStringExpander.ParseXmlIfNeeded();
                formatStringExpander = (FormatStringExpander)((ICloneable)formatStringExpander).Clone();
                return new DayOfWeekMembership(this, key, formatStringExpander, dataFields, this);
            }

            /// <summary>
            /// Specifies a collection of supported non-macro tokens in the format string that
            /// describes the name of a grouping. 
            /// </summary>
            /// <remarks>
            /// In any case the string "Key" is the smallest collection that may be returned.
            /// </remarks>
            /// <seealso cref="DataField.EqualKeyGrouping{TKey}.CreateGroupFromKey(TKey, SortDirection, FormatStringExpander, DataFieldCollection)"/>
            /// <seealso cref="DataField.EqualKeyGrouping{TKey}.CreateGroupFromValue(object, SortDirection, FormatStringExpander, DataFieldCollection)"/>
            protected override ICollection<string> GetMacros()
            {
                // "Name" is added beside the base tokens, and it is expanded by
                // DayOfWeekMembership.ExpandMacro.
                var baseCollection = base.GetMacros();
                baseCollection.Add("Name");
                return baseCollection;
            }

            /// <summary>
            /// Creates a grouping with the given value.
            /// </summary>
            /// <param name="value">The value of the grouping to create</param>
            /// <param name="sortDirection">The <see cref="SortDirection"/> of the grouping.</param>
            /// <param name="formatStringExpander">The <see cref="FormatStringExpander"/> used to generate the title of the grouping.</param>
            /// <param name="dataFields">The <see cref="DataFieldCollection"/> containing the <see cref="DataField"/> that holds this algorithm.</param>
            /// <returns>A grouping with the given value.</returns>
            protected override GroupDefinition CreateGroupFromValue(object value, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                var key = GetKeyFromValue(value);
                var groupDetails = CreateMembership(key, sortDirection, formatStringExpander, dataFields);
                // This stores the grouped value so the Name macro can print its localized day
                // name. Groups created from a key alone (see CreateGroupFromKey) leave GroupDate
                // null. Anything but a boxed DateTime (null, DBNull) leaves it null.
                groupDetails.GroupDate = value as DateTime?;
                return groupDetails;
            }

            /// <summary>
            /// Generates a <see cref="IGroupingExpression"/> based on the logical XML equivalent of the grouping details. When <paramref name="supported"/> has the value <c>false</c>, the returned value is ignored.
            /// </summary>
            /// <returns>an expression capable of evaluating the grouping logic of the derived class</returns>
            /// <param name="dataFields">The <see cref="DataField"/>s to examine for grouping.</param>
            /// <param name="sortDirection">The sort direction specifier for sorting items belonging to each defined group.</param>
            /// <param name="supported">Where to store the fact that this manner of grouping is supported within expressions</param>
            /// <remarks>
            /// When overridden in a derived class, this method should construct an
            /// expression capable of duplicating the client-side grouping
            /// logic of the derived class in a non-windows environment, and
            /// store <c>true</c> in the supported parameter.
            /// <para/>
            /// If the grouping logic is not supported by XML expressions within the derived class,
            /// this method should store <c>false</c> in the supported parameter.  In this case
            /// the construction of the expression and the return value of the function are each
            /// mandatory but may be returned as <c>null</c>, since they will be ignored.
            /// </remarks>
            protected override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
            {
                var tree = default(TreeGroupingExpression);
                var expr = default(NumericCondition);
                expr = new NumericCondition()
                {
                    TestCondition =
                        new DateTimeEqual()
                        {
                            LeftHandOperand = new DateTimeLeaf() { Value = (DateTimeDataField)DataField },
                            RightHandOperand = new DateTimeLeaf() { Value = null }
                        },
                    FalseExpression =
                        new DateTimeDayOfWeek()
                        {
                            Operand = (IOperand<DateTime>)DataField.CreateLeafOperand(),
                        },
                };

                // Same null handling as the day-of-month grouping: null rows keep a null key
                // unless AssumeValue applies.
                if (DataField.NullUsage != NullUsage.AssumeValue || DataField.NullValue == null)
                {
                    expr.TrueExpression = new NumericLeaf() { Value = null };
                }
                else if (DataField.NullValue != null)
                {
                    // Here the assumed null value is cast directly to DateTime? rather than passed
                    // through ConversionFunction, so NullValue must already be a DateTime.
                    expr.TrueExpression = new DateTimeDayOfWeek()
                    {
                        Operand = new DateTimeLeaf() { Value = (DateTime?)DataField.NullValue }
                    };
                }

                // The condition is built first and then wrapped, so the tree holds the
                // TrueExpression chosen above.
                tree = new TreeGroupingExpression() { Tree = expr };
                // Day-of-week grouping can always be expressed, so supported is set to true
                // unconditionally.
                supported = true;
                return tree;
            }

            /// <summary>
            /// Generates an expression that represents an equality condition between the two
            /// given <paramref name="left"/> and <paramref name="right"/> parameters.
            /// </summary>
            /// <param name="left">
            /// An expression representing the left hand operand of the equality expression. This
            /// expression represents the values of the field being grouped.
            /// </param>
            /// <param name="right">
            /// An expression representing the right hand operand of the equality expression. This
            /// expression contains the literal value from which the key is extracted.
            /// </param>
            /// <returns>
            /// An expression that represents the equality condition between the two supplied expressions.
            /// </returns>
            protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
            {
                // Same shape as the day-of-month filter, comparing the field's day-of-week number
                // with the literal's key.
                IOperand<double> expr1 = new DateTimeDayOfWeek((DateTimeLeaf)left);
                // A null key makes this cast throw, so the literal must hold a date.
                IOperand<double> expr2 = new NumericLeaf() { Value = (int)GetKeyFromValue(right.Value) };
                return new NumericEqual(expr1, expr2);
            }

            /// <summary>
            /// Performs an extraction of the appropriate key from the specified value.
            /// </summary>
            /// <param name="value">The value from which to extract the appropriate key.</param>
            /// <returns>The appropriate key for the given value.</returns>
            protected override int? GetKeyFromValue(DateTime value)
            {
                // DayOfWeek numbers Sunday 0 through Saturday 6, so a Wednesday gives key 3
                // regardless of the date or time of day.
                return (int)(value.DayOfWeek);
            }

            /// <summary>
            /// Creates a grouping from the given parameters.
            /// </summary>
            /// <param name="key">The key for the new grouping.</param>
            /// <param name="sortDirection">The sort direction for the new grouping.</param>
            /// <param name="formatStringExpander">The <see cref="FormatStringExpander"/> used to generate the title of the grouping.</param>
            /// <param name="dataFields">The <see cref="DataFieldCollection"/> containing the <see cref="DataField"/> that holds this algorithm.</param>
            /// <returns>A grouping with the given key.</returns>
            protected override GroupDefinition CreateGroupFromKey(int? key, SortDirection sortDirection, FormatStringExpander formatStringExpander, DataFieldCollection dataFields)
            {
                // Unlike CreateGroupFromValue, this leaves GroupDate unset, so only the key is
                // known for such a group.
                return CreateMembership(key, sortDirection, formatStringExpander, dataFields);
            }

            /// <summary>
            /// Gets the default value of the title given to groups created by this algorithm.
            /// This will be used unless a name is assigned, or an overriden implementation of the
            /// <see cref="CreateGroupFromKey(int?, SortDirection, FormatStringExpander, DataFieldCollection)"/>
            /// is provided.
            /// </summary>
            /// <seealso cref="DataField.EqualKeyGrouping{TKey}.CreateGroupFromKey(TKey, SortDirection, FormatStringExpander, DataFieldCollection)"/>
            /// <seealso cref="Title"/>
            /// <seealso cref="Name"/>
            protected override string DefaultTitle
            {
                // Titles default to the localized day name rather than the numeric key, which
                // would otherwise read 0–6.
                get { return "{Name}"; }
            }

            /// <summary>
            /// Defines the grouping details of grouping by day of week with a non-null value.
            /// </summary>
            private sealed class DayOfWeekMembership : DateTimeGroupDefinition
            {
                DateTime? m_value;

                /// <summary>
                /// Initializes a new instance of the <see cref="DayOfWeekMembership"/> class
                /// with the given key.
                /// </summary>
                public DayOfWeekMembership(DataField.EqualKeyGrouping<int, DateTime> keyGrouping,
                  int? key, FormatStringExpander formatExpander, DataFieldCollection parent,
                  DataField.GroupMembershipBase membership) :
                    base(keyGrouping, key, formatExpander, parent, membership)
                { }

                /// <summary>
                /// Gets or sets the value for which to group.
                /// </summary>
                public DateTime? GroupDate
                {
                    get { return m_value; }
                    set { m_value = value; }
                }

                /// <summary>
                /// Expands an macro found in the <see cref="GroupDefinition"/>'s format string.
                /// </summary>
                /// <param name="expanded">
                /// The item to push any rendered results onto.  If this parameter has the value 
                /// <c>null</c>, an instance of a <see cref="FormatStringExpander.TextItem"/> 
                /// will be created and this parameter will be stored.
                /// </param>
                /// <param name="token">An <see cref="FormatStringExpander.Token"/> 
                /// representing the name of the macro to generate.</param>
                /// <param name="info">The culture-specific information to use when creating the output.</param>
                protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem expanded, FormatStringExpander.Token token, System.Globalization.CultureInfo info)
                {
                    switch (token.Value)
                    {
                        case "Name":
                            expanded = expanded ?? new FormatStringExpander.TextItem();
                            // The full day name of the key in the given culture, for example
                            // "Wednesday" for en-US, so groups made from a key alone are named too.
                            // A null key means the null-values group and takes the resource title.
                            expanded.Value = (Key.HasValue) ? System.Globalization.DateTimeFormatInfo.GetInstance(info).GetDayName((DayOfWeek)Key.Value) : Resources.NullGroupTitle;
                            break;
                        default:
                            // Tokens other than Name, such as Key, fall through to the base
                            // expansion.
                            base.ExpandMacro(ref expanded, token, info);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Defines a grouping algorithm that arranges dates into intervals relative to the
        /// current date: today, yesterday, the earlier days of the current week, the previous
        /// three weeks and the previous three months.
        /// </summary>
        /// <seealso cref="VariableSizeIntervalGrouping">VariableSizeIntervalGrouping</seealso>
        public partial class OutlookIntervalGrouping : VariableSizeIntervalGrouping
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="OutlookIntervalGrouping"/> class.
            /// </summary>
            public OutlookIntervalGrouping()
            {
                // The lower and upper titles are set before any interval is defined and don't
                // depend on the current date.
                LowerGroupTitle = Resources.OutlookIntervalLowerGroupTitle;
                UpperGroupTitle = Resources.OutlookIntervalUpperGroupTitle;

                //First, we'll compute the day of the week this week...
                int dayOfWeek = (int)DateTime.Today.DayOfWeek;

                // Origin lies (day of week + OriginDaysOffset) days before today, and the constant
                // 111 equals the month and week sizes added below (3 × 30 + 3 × 7 = 111). Because
                // of that, the summed interval sizes reach from Origin to now. For example, on a
                // Wednesday (3) Origin is today minus 114 days, and the intervals are 90 + 21
                // days, then Sunday and Monday, then yesterday and the time since midnight.
                // Changing a size or count here needs the same change in the constant.
                Collection<IntervalDefinition<TimeSpan>> intervals = Intervals;

                //First, define the last three weeks and three months,
                //since they're the same in every culture and are static.
                intervals.Add(new IntervalDefinition<TimeSpan>()
                {
                    Title = Resources.OutlookIntervalThreeMonthsAgo,
                    Size = new TimeSpan(30, 0, 0, 0)
                });
                // Months are approximated as fixed 30-day spans, so these bounds don't follow
                // calendar month boundaries.
                intervals.Add(new IntervalDefinition<TimeSpan>()
                {
                    Title = Resources.OutlookIntervalTwoMonthsAgo,
                    Size = new TimeSpan(30, 0, 0, 0)
                });
                intervals.Add(new IntervalDefinition<TimeSpan>()
                {
                    Title = Resources.OutlookIntervalLastMonth,
                    Size = new TimeSpan(30, 0, 0, 0)
                });
                // The weeks are fixed 7-day spans that end where the current week's Sunday begins.
                intervals.Add(new IntervalDefinition<TimeSpan>()
                {
                    Title = Resources.OutlookIntervalThreeWeeksAgo,
                    Size = new TimeSpan(7, 0, 0, 0)
                });
                intervals.Add(new IntervalDefinition<TimeSpan>()
                {
                    Title = Resources.OutlookIntervalTwoWeeksAgo,
                    Size = new TimeSpan(7, 0, 0, 0)
                });
                intervals.Add(new IntervalDefinition<TimeSpan>()
                {
                    Title = Resources.OutlookIntervalLastWeek,
                    Size = new TimeSpan(7, 0, 0, 0)
                });

                //Now add the days of the week interval for the rest of the week before yesterday:
                for (int i = 0; i < dayOfWeek - 1; ++i)
                {
                    // The loop runs (day of week − 1) times, from Sunday (0) up to the day before
                    // yesterday. On a Thursday (4) it adds Sunday, Monday and Tuesday, and
                    // Wednesday is added as yesterday. On Sunday (0) and Monday (1) it adds
                    // nothing.
                    IntervalDefinition<TimeSpan> interval = new IntervalDefinition<TimeSpan>() { Size = new TimeSpan(1, 0, 0, 0) };
                    // The cast relies on DayOfWeek numbering Sunday as 0, so the current week
                    // always starts on Sunday whatever the culture. Only the titles come from
                    // localized resources.
                    switch ((DayOfWeek)(i))
                    {
                        case DayOfWeek.Sunday: interval.Title = Resources.OutlookIntervalSunday; break;
                        case DayOfWeek.Monday: interval.Title = Resources.OutlookIntervalMonday; break;
                        case DayOfWeek.Tuesday: interval.Title = Resources.OutlookIntervalTuesday; break;
                        case DayOfWeek.Wednesday: interval.Title = Resources.OutlookIntervalWednesday; break;
                        case DayOfWeek.Thursday: interval.Title = Resources.OutlookIntervalThursday; break;
                        case DayOfWeek.Friday: interval.Title = Resources.OutlookIntervalFriday; break;
                        case DayOfWeek.Saturday: interval.Title = Resources.OutlookIntervalSaturday; break;
                    }
                    Intervals.Add(interval);
                }

                //Add yesterday if it would occur between now and the day of the week this week:
                if (dayOfWeek > 0)
                {
                    // On Sunday this is skipped, so yesterday (Saturday) lies inside the last-week
                    // interval. Without that, the days up to today would total one day more than
                    // Origin allows for.
                    intervals.Add(new IntervalDefinition<TimeSpan>()
                    {
                        Title = Resources.OutlookIntervalYesterday,
                        Size = new TimeSpan(1, 0, 0, 0)
                    });
                }

                //And, lastly, add today to signify the time from today to now:
                intervals.Add(new IntervalDefinition<TimeSpan>()
                {
                    Title = Resources.OutlookIntervalToday,
                    Size = DateTime.Now - DateTime.Today
                });

                //Now, update the numeric origin to the correct value.
                Origin = DateTime.Today - new TimeSpan((int)DateTime.Today.DayOfWeek + OriginDaysOffset, 0, 0, 0);
            }

            // Constants ---------------------------------------------------------------------

            /// <summary>
            /// Defines the offset to be used in computing the origin.
            /// </summary>
            const int OriginDaysOffset = 111;
        }
    }
}
