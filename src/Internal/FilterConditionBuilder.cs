/*
 * Translates a boolean filter expression into per-field filtering conditions and stores them in a
 * FilterConditionCollection. The expression is split into top-level And operands. Each operand
 * must either compare exactly one field, which gives a mandatory condition, or be the single
 * allowed Or group, whose branches give non-mandatory conditions. Each comparison goes through
 * CreateCondition, which builds a generic typed comparison, a string condition or a date-time
 * condition. For date-time fields, the single-selection day-of-week and week-of-month conditions
 * are merged once everything has been added.
 */
namespace SysaVo.WinForms.Data.Internal
{
	using System;
	using System.Collections.Generic;
	using SysaVo.WinForms.Data.Expressions;
	using SysaVo.WinForms.Internal;

	internal static class FilterConditionBuilder
	{
		/// <summary>
		/// Returns true when the expression was fully translated or there was nothing to translate,
		/// and false as soon as any part can't be expressed. Conditions are written to the
		/// collection only at the very end, so a false return leaves it unchanged.
		/// </summary>
		public static bool TryBuildFilter(IOperand<bool> expression, IIndexableEnumerable<DataField> fields, ref FilterConditionCollection conditions)
		{
			// A null expression or an empty field list counts as success and adds no conditions.
			if (expression == null)
			{
				return true;
			}
			else if (fields == null || fields.Count == 0)
			{
				return true;
			}
			OperandList andOperands = OperandTreeHelper.CollectOperands<And>(expression);
			// optionalConditions collects the Or group's conditions, while operandsByField groups
			// the plain conjuncts by their field so they are converted field by field after the
			// loop.
			Dictionary<DataField, ContainerList> optionalConditions = new Dictionary<DataField, ContainerList>();
			Dictionary<DataField, OperandList> operandsByField = new Dictionary<DataField, OperandList>();
			bool hasOrGroup = false;
			for (int index = 0; index < andOperands.Count; index++)
			{
				IOperand<bool> operand = andOperands[index];
				if (operand == null)
				{
					return false;
				}
				OperandList orOperands = OperandTreeHelper.CollectOperands<Or>(operand);
				// A count of 1 means this conjunct is not an Or, so it must touch exactly one
				// field; a conjunct that compares two fields, or none, rejects the whole filter.
				if (orOperands.Count == 1)
				{
					IList<DataField> dataFields = operand.GetDataFields();
					if (dataFields.Count != 1)
					{
						return false;
					}
					AddToList<DataField, OperandList, IOperand<bool>>(operandsByField, dataFields[0], operand);
				}
				else
				{
					// Only one Or group can be expressed, so (A or B) and (C or D) returns false.
					if (hasOrGroup)
					{
						return false;
					}
					if (TryAddOrGroup(optionalConditions, orOperands))
					{
						hasOrGroup = true;
					}
					else
					{
						return false;
					}
				}
			}
			// Plain conjuncts are turned into conditions only after every one has passed the
			// single-field check, and all of them are marked mandatory.
			Dictionary<DataField, ContainerList> mandatoryConditions = new Dictionary<DataField, ContainerList>();
			foreach (OperandList fieldOperands in operandsByField.Values)
			{
				foreach (IOperand<bool> fieldOperand in fieldOperands)
				{
					if (!TryAddCondition(fieldOperand, mandatoryConditions, true, false))
					{
						return false;
					}
				}
			}
			// Optional conditions are applied first, so for a field used in both, the Or group's
			// containers come earlier in its list; each call merges date-time parts only among
			// conditions with its own mandatory flag.
			ApplyConditions(conditions, optionalConditions, false);
			ApplyConditions(conditions, mandatoryConditions, true);
			return true;
		}
		/// <summary>
		/// Turns each branch of the Or group into a non-mandatory condition, peeling off one outer
		/// Not per branch and passing it on as the negate flag. A branch that can't be built fails
		/// the group; entries added before it stay in the dictionary, which the caller then
		/// discards.
		/// </summary>
		private static bool TryAddOrGroup(Dictionary<DataField, ContainerList> conditions, OperandList operands)
		{
			for (int index = 0; index < operands.Count; index++)
			{
				IOperand<bool> operand = operands[index];
				bool negated = false;
				Not not = operand as Not;
				if (not != null)
				{
					negated = true;
					operand = not.Operand;
				}
				if (!TryAddCondition(operand, conditions, false, negated))
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// For each field that got conditions, switches filtering on through the collection's
		/// indexer and appends the conditions; date-time fields then have their part conditions
		/// merged.
		/// </summary>
		private static void ApplyConditions(FilterConditionCollection conditions, Dictionary<DataField, ContainerList> fieldConditions, bool mandatory)
		{
			foreach (KeyValuePair<DataField, ContainerList> entry in fieldConditions)
			{
				FieldFiltering filtering = conditions[entry.Key];
				filtering.FilterOn = true;
				filtering.Conditions.AddRange(entry.Value);
				if (entry.Key is DateTimeDataField)
				{
					MergeDateTimeConditions(filtering, mandatory, entry.Key);
				}
			}
		}
		/// <summary>
		/// Folds the week-of-month, day-of-week, negated week-of-month and negated field conditions
		/// of one mandatory flag into a single condition per kind, carrying the union of their
		/// indexes. For example, two mandatory day-of-week conditions selecting indexes 1 and 3
		/// become one condition with both days selected, appended after the remaining conditions.
		/// </summary>
		private static void MergeDateTimeConditions(FieldFiltering filtering, bool mandatory, DataField field)
		{
			DateTimeWeekOfMonthEditor.WeekOfMonthCondition weekOfMonth = new DateTimeWeekOfMonthEditor.WeekOfMonthCondition(field);
			weekOfMonth.Mandatory = mandatory;
			DayOfWeekConditionEditor.DayOfWeekCondition dayOfWeek = new DayOfWeekConditionEditor.DayOfWeekCondition(field);
			dayOfWeek.Mandatory = mandatory;
			NotWeekOfMonthEditor.NegatedWeekOfMonthCondition negatedWeekOfMonth = new NotWeekOfMonthEditor.NegatedWeekOfMonthCondition(field);
			negatedWeekOfMonth.Mandatory = mandatory;
			FieldConditionEditor.NegatedFieldCondition negatedField = new FieldConditionEditor.NegatedFieldCondition(field);
			negatedField.Mandatory = mandatory;
			bool hasWeekOfMonth = false;
			bool hasDayOfWeek = false;
			bool hasNegatedWeekOfMonth = false;
			bool hasNegatedField = false;
			// Iterates over a copy because matching containers are removed from
			// filtering.Conditions inside the loop.
			List<TreeFieldFilteringConditionContainer> existing = new List<TreeFieldFilteringConditionContainer>(filtering.Conditions);
			foreach (TreeFieldFilteringConditionContainer container in existing)
			{
				// Conditions with the other mandatory flag are skipped, so Or-group and And
				// conditions are never merged together.
				if (container.Condition.Mandatory != mandatory)
				{
					continue;
				}
				DateTimeWeekOfMonthEditor.WeekOfMonthCondition weekCondition = container.Condition as DateTimeWeekOfMonthEditor.WeekOfMonthCondition;
				if (weekCondition != null)
				{
					// Only the first selected index is read, which is the single index
					// CreateDatePartCondition sets when it builds such a condition.
					int week = weekCondition.GetSelectedWeeks()[0];
					weekOfMonth.SetWeekSelected(week, true);
					filtering.Conditions.Remove(container);
					hasWeekOfMonth = true;
					continue;
				}
				DayOfWeekConditionEditor.DayOfWeekCondition dayCondition = container.Condition as DayOfWeekConditionEditor.DayOfWeekCondition;
				if (dayCondition != null)
				{
					int day = dayCondition.GetSelectedDayIndexes()[0];
					dayOfWeek.SetDaySelected(day, true);
					filtering.Conditions.Remove(container);
					hasDayOfWeek = true;
					continue;
				}
				NotWeekOfMonthEditor.NegatedWeekOfMonthCondition negatedWeekCondition = container.Condition as NotWeekOfMonthEditor.NegatedWeekOfMonthCondition;
				if (negatedWeekCondition != null)
				{
					int week = negatedWeekCondition.GetInnerIndices()[0];
					negatedWeekOfMonth.SetChildFlag(week, true);
					filtering.Conditions.Remove(container);
					hasNegatedWeekOfMonth = true;
					continue;
				}
				FieldConditionEditor.NegatedFieldCondition negatedFieldCondition = container.Condition as FieldConditionEditor.NegatedFieldCondition;
				if (negatedFieldCondition != null)
				{
					int item = negatedFieldCondition.GetChildIndexes()[0];
					negatedField.SetItem(item, true);
					filtering.Conditions.Remove(container);
					hasNegatedField = true;
				}
			}
			// A merged condition is added only for a kind that had at least one match, so a field
			// with no part conditions gains nothing here.
			if (hasWeekOfMonth)
			{
				filtering.Conditions.Add(weekOfMonth);
			}
			if (hasDayOfWeek)
			{
				filtering.Conditions.Add(dayOfWeek);
			}
			if (hasNegatedWeekOfMonth)
			{
				filtering.Conditions.Add(negatedWeekOfMonth);
			}
			if (hasNegatedField)
			{
				filtering.Conditions.Add(negatedField);
			}
		}
		/// <summary>
		/// Builds one condition from a single-field operand and files it under that field. Nots are
		/// simplified and combined with the incoming flag by XOR: an Or branch Not(x) arrives with
		/// negate true, and if x itself simplifies to a negated comparison, the two cancel to
		/// false. Operands that aren't binary operations, or that CreateCondition can't map, return
		/// false.
		/// </summary>
		private static bool TryAddCondition(IOperand<bool> operand, Dictionary<DataField, ContainerList> conditions, bool mandatory, bool negate)
		{
			if (operand != null)
			{
				IList<DataField> dataFields = operand.GetDataFields();
				if (dataFields.Count == 1)
				{
					DataField field = dataFields[0];
					bool negated;
					operand = OperandTreeHelper.SimplifyNot(operand, out negated);
					negate ^= negated;
					ITreeFieldFilteringCondition condition = CreateCondition(operand as IBinaryOperation, field, negate);
					if (condition != null)
					{
						condition.Mandatory = mandatory;
						AddToList<DataField, ContainerList, TreeFieldFilteringConditionContainer>(conditions, field, new TreeFieldFilteringConditionContainer()
						{
							Condition = condition
						});
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Get-or-create helper: the first item for a key creates its list, and later items for
		/// that key are appended in arrival order.
		/// </summary>
		private static void AddToList<TKey, TList, TItem>(Dictionary<TKey, TList> lists, TKey key, TItem item) where TList : List<TItem>, new()
		{
			TList list;
			if (!lists.TryGetValue(key, out list))
			{
				list = new TList();
				lists.Add(key, list);
			}
			list.Add(item);
		}
		/// <summary>
		/// Date-time fields are dispatched before the leaf check because their comparisons may wrap
		/// the field or the constant in a date-part operation rather than a plain leaf. Other
		/// fields need a leaf on both sides, with the field on one side and the constant on the
		/// other; a field-to-field comparison or a null constant yields null.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateCondition(IBinaryOperation operation, DataField field, bool negate)
		{
			if (operation == null)
			{
				return null;
			}
			DateTimeDataField dateTimeField = field as DateTimeDataField;
			if (dateTimeField != null)
			{
				return CreateDateTimeCondition(operation, dateTimeField, negate);
			}
			ILeafOperand left = operation.LeftHandOperand as ILeafOperand;
			ILeafOperand right = operation.RightHandOperand as ILeafOperand;
			if (left == null || right == null)
			{
				return null;
			}
			object value;
			if (left.DataField != null)
			{
				if (right.DataField != null)
				{
					return null;
				}
				value = right.Value;
			}
			else
			{
				// The left leaf has no field, so the constant comes from it; the single-field
				// check upstream leaves the field on the right.
				value = left.Value;
			}
			if (value != null)
			{
				return CreateTypedCondition(operation, field, negate, value);
			}
			return null;
		}
		private static string GetFieldSideId(IBinaryOperation operation)
		{
			// With the constant on the left, the comparison is mirrored so it reads from the field side.
			ILeafOperand left = operation.LeftHandOperand as ILeafOperand;
			if (left == null || left.DataField != null)
			{
				return operation.ID;
			}
			// Example: 5 < Price gives greaterThan, read as Price > 5; IDs with no mirror, such as
			// equal or contains, fall through unchanged.
			switch (operation.ID)
			{
				case "lessThan":
					return "greaterThan";
				case "greaterThan":
					return "lessThan";
				case "lessThanEqual":
					return "greaterThanEqual";
				case "greaterThanEqual":
					return "lessThanEqual";
			}
			return operation.ID;
		}
		/// <summary>
		/// Picks a generic comparison condition from the field-side ID and the negate flag. Each
		/// pair of IDs are complements, so negation swaps to the other member: Not(Price &lt; 10)
		/// has ID lessThan with negate true and gives GreaterThanOrEqualCondition. IDs outside the
		/// three pairs go to the string conditions.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateTypedCondition(IBinaryOperation operation, DataField field, bool negate, object value)
		{
			Type conditionType = null;
			string id = GetFieldSideId(operation);
			switch (id)
			{
				case "equal":
				case "notEqual":
				{
					// Equal is chosen for equal without negation or for notEqual with negation;
					// the other two combinations give NotEqual.
					if (negate != (id == "equal"))
					{
						conditionType = typeof(ConditionEditorBase.EqualFilteringCondition<>);
					}
					else
					{
						conditionType = typeof(ConditionEditorBase.NotEqualCondition<>);
					}
					break;
				}
				case "lessThan":
				case "greaterThanEqual":
				{
					if (negate != (id == "greaterThanEqual"))
					{
						conditionType = typeof(ConditionEditorBase.GreaterThanOrEqualCondition<>);
					}
					else
					{
						conditionType = typeof(ConditionEditorBase.LessThanCondition<>);
					}
					break;
				}
				case "greaterThan":
				case "lessThanEqual":
				{
					if (negate != (id == "lessThanEqual"))
					{
						conditionType = typeof(ConditionEditorBase.LessThanOrEqualCondition<>);
					}
					else
					{
						conditionType = typeof(ConditionEditorBase.GreaterThanCondition<>);
					}
					break;
				}
				default:
				{
					return CreateStringCondition(id, field, value, negate);
				}
			}
			Type inputType = operation.InputType;
			// The generic condition is closed over the operation's InputType and built only when
			// the constant's runtime type matches it exactly; an int constant against a double
			// input yields null and rejects the filter.
			if (value.GetType() == inputType)
			{
				Type genericType = conditionType.MakeGenericType(new Type[]
					{
						inputType
					});
				// The closed condition type is instantiated through a constructor that takes the
				// field and the value.
				return (TreeFieldFilteringCondition)Activator.CreateInstance(genericType, new object[]
					{
						field,
						value
					});
			}
			return null;
		}
		/// <summary>
		/// Maps contains, startsWith and endsWith to their plain or negated string conditions, with
		/// the constant cast to string; any other ID returns null, which makes the whole filter
		/// fail.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateStringCondition(string id, DataField field, object value, bool negate)
		{
			switch (id)
			{
				case "contains":
				{
					if (negate)
					{
						return new NotContainsConditionEditor.StringNotContainsCondition()
						{
							DataField = field,
							Value = (string)value
						};
					}
					else
					{
						return new ContainsConditionEditor.StringContainsCondition()
						{
							DataField = field,
							Value = (string)value
						};
					}
				}
				case "startsWith":
				{
					if (negate)
					{
						return new NotStartsWithConditionEditor.StringNotStartsWithCondition()
						{
							DataField = field,
							Value = (string)value
						};
					}
					else
					{
						return new StartsWithConditionEditor.StringStartsWithCondition()
						{
							DataField = field,
							Value = (string)value
						};
					}
				}
				case "endsWith":
				{
					if (negate)
					{
						return new NotEndsWithConditionEditor.StringNotEndsWithCondition()
						{
							DataField = field,
							Value = (string)value
						};
					}
					else
					{
						return new EndsWithConditionEditor.StringEndsWithCondition()
						{
							DataField = field,
							Value = (string)value
						};
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Handles a comparison of the whole date against a constant. The constant, whether a plain
		/// DateTime or a relative VariableDateTime, is brought to VariableDateTime; sameDay becomes
		/// an equal or not-equal condition at Day level, and other IDs go to
		/// CreateVariableDateCondition.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateDateCondition(IBinaryOperation operation, DateTimeDataField field, bool negate)
		{
			ILeafOperand left = operation.LeftHandOperand as ILeafOperand;
			ILeafOperand right = operation.RightHandOperand as ILeafOperand;
			if (left == null || right == null)
			{
				return null;
			}
			// A null here covers field-to-field and constant-to-constant comparisons, and it
			// rejects the condition.
			object value = GetConstantValue(operation);
			if (value == null)
			{
				return null;
			}
			VariableDateTime dateValue;
			if (value is VariableDateTime)
			{
				dateValue = (VariableDateTime)value;
			}
			else
			{
				dateValue = (VariableDateTime)(DateTime)value;
			}
			if (operation.ID != "sameDay")
			{
				return CreateVariableDateCondition(operation, field, negate, dateValue);
			}
			IDateTimeFilteringCondition condition;
			if (!negate)
			{
				DateTimeEqualConditionEditor.DateTimeEqualCondition equalCondition = new DateTimeEqualConditionEditor.DateTimeEqualCondition();
				equalCondition.DataField = field;
				condition = equalCondition;
			}
			else
			{
				NotEqualConditionEditor3.NotEqualDateTimeCondition notEqualCondition = new NotEqualConditionEditor3.NotEqualDateTimeCondition();
				notEqualCondition.DataField = field;
				condition = notEqualCondition;
			}
			condition.Value = dateValue;
			condition.Level = DateTimeLevel.Day;
			return condition;
		}
		/// <summary>
		/// Maps the field-side ID and the negate flag to a date-time condition using the same
		/// complement pairs as CreateTypedCondition. Unlike CreateLevelCondition, it sets no Level;
		/// unsupported IDs return null.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateVariableDateCondition(IBinaryOperation operation, DateTimeDataField field, bool negate, VariableDateTime value)
		{
			TypedTreeFieldFilteringCondition<VariableDateTime> condition;
			string id = GetFieldSideId(operation);
			switch (id)
			{
				case "equal":
				case "notEqual":
				{
					if (negate != (id == "equal"))
					{
						condition = new DateTimeEqualConditionEditor.DateTimeEqualCondition();
					}
					else
					{
						condition = new NotEqualConditionEditor3.NotEqualDateTimeCondition();
					}
					break;
				}
				case "greaterThan":
				case "lessThanEqual":
				{
					if (negate != (id == "greaterThan"))
					{
						condition = new DateTimeGreaterThanEditor.DateTimeGreaterThanCondition();
					}
					else
					{
						condition = new LessThanEqualConditionEditor3.DateTimeLessThanEqualCondition();
					}
					break;
				}
				case "lessThan":
				case "greaterThanEqual":
				{
					// lessThan, or a negated greaterThanEqual, gives NotLessThanCondition;
					// greaterThanEqual, or a negated lessThan, gives DateTimeFilteringCondition.
					if (negate != (id == "lessThan"))
					{
						condition = new DateTimeLessThanEditor.NotLessThanCondition();
					}
					else
					{
						condition = new DateTimeConditionEditor.DateTimeFilteringCondition();
					}
					break;
				}
				default:
				{
					return null;
				}
			}
			condition.DataField = field;
			condition.Value = value;
			return condition;
		}
		/// <summary>
		/// Detects date-part comparisons, where one or both sides is a UnaryOperation&lt;double,
		/// DateTime&gt; such as yearOfDate, and finds the constant leaf to compare against. When
		/// neither side is such a part, the whole-date path in CreateDateCondition is used.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateDateTimeCondition(IBinaryOperation operation, DateTimeDataField field, bool negate)
		{
			if (field == null)
			{
				return null;
			}
			IOperand left = operation.LeftHandOperand;
			IOperand right = operation.RightHandOperand;
			UnaryOperation<double, DateTime> leftPart = left as UnaryOperation<double, DateTime>;
			UnaryOperation<double, DateTime> rightPart = right as UnaryOperation<double, DateTime>;
			string partId = string.Empty;
			ILeafOperand constant = null;
			if (leftPart != null)
			{
				if (rightPart != null)
				{
					// With a part on both sides, the two must be the same part, and the constant
					// is the inner operand of the side that lacks the field: yearOfDate(field) ==
					// yearOfDate(constant) reads it from the right.
					if (left.ID != right.ID)
					{
						return null;
					}
					partId = left.ID;
					if (leftPart.ContainsDataField(field))
					{
						constant = rightPart.Operand as ILeafOperand;
					}
					else
					{
						constant = leftPart.Operand as ILeafOperand;
					}
				}
				else
				{
					constant = right as ILeafOperand;
					partId = left.ID;
				}
			}
			else if (rightPart != null)
			{
				constant = left as ILeafOperand;
				partId = right.ID;
			}
			else
			{
				return CreateDateCondition(operation, field, negate);
			}
			// A constant side that is not a leaf, such as another operation, rejects the
			// condition.
			if (constant != null)
			{
				return CreateDatePartCondition(operation, field, negate, partId, constant);
			}
			return null;
		}
		/// <summary>
		/// Turns a date-part comparison into a condition. Year, month and day parts become a
		/// level-based comparison against a representative date. Day-of-week and week-of-month
		/// return single-index selection conditions at once, which MergeDateTimeConditions later
		/// combines.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateDatePartCondition(IBinaryOperation operation, DateTimeDataField field, bool negate, string partId, ILeafOperand constant)
		{
			DateTimeLevel level = DateTimeLevel.ExactTime;
			int number = 0;
			VariableDateTime? dateValue = null;
			object value;
			if (constant is VariableDateTimeLeaf)
			{
				value = (VariableDateTime)(VariableDateTimeLeaf)constant;
			}
			else
			{
				value = constant.Value;
			}
			dateValue = value as VariableDateTime?;
			// A numeric constant is truncated toward zero, so 3.7 becomes 3; a DateTime is
			// converted, and any other type that isn't already a VariableDateTime rejects the
			// condition.
			if (value is double)
			{
				double? numericValue = value as double?;
				if (!numericValue.HasValue)
				{
					return null;
				}
				number = (int)numericValue.Value;
			}
			else if (value is DateTime)
			{
				dateValue = (VariableDateTime)(DateTime)value;
			}
			else if (!dateValue.HasValue && number == 0)
			{
				return null;
			}
			switch (partId)
			{
				case "yearOfDate":
				{
					level = DateTimeLevel.Year;
					if (!dateValue.HasValue)
					{
						// A bare year becomes January 1 of that year, so 2020 gives 2020-01-01;
						// the year must lie within DateTime's range of 1 to 9999, or the filter is
						// rejected.
						if (number < DateTime.MinValue.Year || number > DateTime.MaxValue.Year)
						{
							return null;
						}
						dateValue = (VariableDateTime)new DateTime(number, 1, 1);
					}
					break;
				}
				case "monthOfYear":
				{
					level = DateTimeLevel.MonthOfYear;
					if (!dateValue.HasValue)
					{
						// A bare month becomes day 1 of that month in the placeholder year 1900,
						// so 3 gives 1900-03-01. Only the month counts at MonthOfYear level. A
						// number outside 1 to 12 rejects the whole filter.
						if (number < 1 || number > 12)
						{
							return null;
						}
						dateValue = (VariableDateTime)new DateTime(1900, number, 1);
					}
					break;
				}
				case "dayOfMonth":
				{
					level = DateTimeLevel.DayOfMonth;
					if (!dateValue.HasValue)
					{
						// A bare day becomes that day of January 1900. A number outside 1 to 31
						// rejects the whole filter.
						if (number < 1 || number > DateTime.DaysInMonth(1900, 1))
						{
							return null;
						}
						dateValue = (VariableDateTime)new DateTime(1900, 1, number);
					}
					break;
				}
				case "dayOfWeek":
				{
					// Only equality is supported here; notEqual is folded into the negate flag, so
					// a notEqual under an outer Not selects the plain condition.
					if (operation.ID != "equal" && operation.ID != "notEqual")
					{
						return null;
					}
					negate ^= operation.ID == "notEqual";
					// The number is used as a day index from 0 to 6; the negated form sets it in a
					// NegatedFieldCondition and the plain form in a DayOfWeekCondition.
					if (number < 0 || number > 6)
					{
						return null;
					}
					if (negate)
					{
						FieldConditionEditor.NegatedFieldCondition negatedCondition = new FieldConditionEditor.NegatedFieldCondition((DataField)field);
						negatedCondition.SetItem(number, true);
						return negatedCondition;
					}
					else
					{
						DayOfWeekConditionEditor.DayOfWeekCondition dayCondition = new DayOfWeekConditionEditor.DayOfWeekCondition((DataField)field);
						dayCondition.SetDaySelected(number, true);
						return dayCondition;
					}
				}
				case "weekOfMonth":
				{
					// As with dayOfWeek, only equal and notEqual are accepted, and notEqual flips
					// negate.
					if (operation.ID != "equal" && operation.ID != "notEqual")
					{
						return null;
					}
					negate ^= operation.ID == "notEqual";
					// Weeks of month 1 to 5 are accepted, stored at the zero-based indexes the week
					// conditions use. Anything else rejects the whole filter.
					if (number < 1 || number > 5)
					{
						return null;
					}
					if (negate)
					{
						NotWeekOfMonthEditor.NegatedWeekOfMonthCondition negatedCondition = new NotWeekOfMonthEditor.NegatedWeekOfMonthCondition((DataField)field);
						negatedCondition.SetChildFlag(number - 1, true);
						return negatedCondition;
					}
					else
					{
						DateTimeWeekOfMonthEditor.WeekOfMonthCondition weekCondition = new DateTimeWeekOfMonthEditor.WeekOfMonthCondition((DataField)field);
						weekCondition.SetWeekSelected(number - 1, true);
						return weekCondition;
					}
				}
				default:
				{
					return null;
				}
			}
			// Every part case that reaches this line has set dateValue, so CreateLevelCondition
			// can read its value.
			return CreateLevelCondition(operation, field, negate, level, dateValue);
		}
		/// <summary>
		/// Uses the same ID-to-condition mapping as CreateVariableDateCondition and also applies
		/// the part's level when the chosen condition supports one, so yearOfDate(field) == 2020
		/// compares at Year level against 2020-01-01.
		/// </summary>
		private static ITreeFieldFilteringCondition CreateLevelCondition(IBinaryOperation operation, DateTimeDataField field, bool negate, DateTimeLevel level, VariableDateTime? value)
		{
			TypedTreeFieldFilteringCondition<VariableDateTime> condition;
			string id = GetFieldSideId(operation);
			switch (id)
			{
				case "equal":
				case "notEqual":
				{
					if (negate != (id == "equal"))
					{
						condition = new DateTimeEqualConditionEditor.DateTimeEqualCondition();
					}
					else
					{
						condition = new NotEqualConditionEditor3.NotEqualDateTimeCondition();
					}
					break;
				}
				case "lessThan":
				case "greaterThanEqual":
				{
					if (negate != (id == "lessThan"))
					{
						condition = new DateTimeLessThanEditor.NotLessThanCondition();
					}
					else
					{
						condition = new DateTimeConditionEditor.DateTimeFilteringCondition();
					}
					break;
				}
				case "greaterThan":
				case "lessThanEqual":
				{
					if (negate != (id == "greaterThan"))
					{
						condition = new DateTimeGreaterThanEditor.DateTimeGreaterThanCondition();
					}
					else
					{
						condition = new LessThanEqualConditionEditor3.DateTimeLessThanEqualCondition();
					}
					break;
				}
				default:
				{
					return null;
				}
			}
			condition.DataField = field;
			condition.Value = value.Value;
			IDateTimeFilteringCondition dateTimeCondition = condition as IDateTimeFilteringCondition;
			if (dateTimeCondition != null)
			{
				dateTimeCondition.Level = level;
			}
			return condition;
		}
		/// <summary>
		/// Finds the constant side of a leaf-to-leaf comparison. A relative date leaf on either
		/// side, the left checked first, is copied into a new VariableDateTime. Otherwise exactly
		/// one side must carry a field, and the other side's value is returned; when both sides or
		/// neither carry one, the result is null.
		/// </summary>
		private static object GetConstantValue(IBinaryOperation operation)
		{
			ILeafOperand left = operation.LeftHandOperand as ILeafOperand;
			ILeafOperand right = operation.RightHandOperand as ILeafOperand;
			if (left == null || right == null)
			{
				return null;
			}
			VariableDateTimeLeaf leftLeaf = left as VariableDateTimeLeaf;
			if (leftLeaf != null)
			{
				return new VariableDateTime()
				{
					DateType = leftLeaf.DateType,
					OffsetDirection = leftLeaf.Direction,
					Offset = leftLeaf.Offset
				};
			}
			VariableDateTimeLeaf rightLeaf = right as VariableDateTimeLeaf;
			if (rightLeaf != null)
			{
				return new VariableDateTime()
				{
					DateType = rightLeaf.DateType,
					OffsetDirection = rightLeaf.Direction,
					Offset = rightLeaf.Offset
				};
			}
			if (left.DataField != null)
			{
				if (right.DataField != null)
				{
					return null;
				}
				return right.Value;
			}
			if (right.DataField == null)
			{
				return null;
			}
			return left.Value;
		}
	}
}
