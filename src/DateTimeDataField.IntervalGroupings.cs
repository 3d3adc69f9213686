/*
 * Supplies the DateTime-specific parts of the fixed-size and variable-size interval groupings for
 * a date/time data field. Both nested groupings turn DateTime values into their tick count as a
 * double, so the generic base grouping can do its interval arithmetic on numbers, and both turn
 * null dates into a null numeric leaf in the expressions they build. The display formats for
 * interval sizes (TimeSpan) and for bounds (DateTime) are computed lazily from the owning field
 * when not set. Set values go through a property manager, with slot 0 for the time span format and
 * slot 1 for the date time format. The variable-size grouping also saves, loads, resets and tracks
 * dirty state for those slots alongside its base class.
 */
namespace SysaVo.WinForms.Data
{
	using System.ComponentModel;
	using System.Windows.Forms;
	using SysaVo.WinForms.Data.Expressions;
	using SysaVo.WinForms.Internal;
	using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

	public sealed partial class DateTimeDataField : DataField, IPropertyManagerContainer
	{
		public partial class FixedSizeIntervalGrouping : DataField.FixedSizeIntervalGrouping<System.DateTime, System.TimeSpan>, IPropertyManagerContainer
		{
			/// <summary>
			/// Slot numbers of the two display formats in the property manager; the setters and the
			/// serialization code pass the same 0 and 1 as literals.
			/// </summary>
			private static class FormatIndexes
			{
				public const int TimeSpanFormatIndex = 0;

				public const int DateTimeFormatIndex = 1;
			}

			public string TimeSpanDisplayFormat
			{
				// When nothing is cached, a throwaway TimeSpanDataField takes the owning date
				// field's precision and its Format is cached. For example, Minute gives a
				// minute-precision time span format. Day, Month, Year and any other value fall to
				// the default of Day, since a time span has no month or year unit.
				get
				{
					if (string.IsNullOrEmpty(this.timeSpanFormat))
					{
						TimeSpanDataField timeSpanDataField = new TimeSpanDataField();
						DateTimeDataField.DateTimePrecision precision = ((DateTimeDataField)this.DataField).Precision;
						switch (precision)
						{
							case DateTimeDataField.DateTimePrecision.Millisecond:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Millisecond;
								break;
							}

							case DateTimeDataField.DateTimePrecision.Second:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Second;
								break;
							}

							case DateTimeDataField.DateTimePrecision.Minute:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Minute;
								break;
							}

							case DateTimeDataField.DateTimePrecision.Hour:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Hour;
								break;
							}

							default:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Day;
								break;
							}
						}
						// Once cached, a later change to the field's precision has no effect until
						// the field is emptied again.
						this.timeSpanFormat = timeSpanDataField.Format;
					}
					return this.timeSpanFormat;
				}
				set
				{
					// Routing the value through slot 0 lets the property manager track set and
					// dirty state; the field keeps whatever Set returns.
					this.timeSpanFormat = this.propertyManager.Set<string>(value, 0);
				}
			}

			public string DateTimeDisplayFormat
			{
				get
				{
					if (string.IsNullOrEmpty(this.dateTimeFormat))
					{
						// Resolved from the owning field's Format and Culture, then cached in the
						// same way as the time span format.
						this.dateTimeFormat = DateTimeDataField.ResolveDateTimeFormat(this.DataField.Format, this.DataField.Culture);
					}
					return this.dateTimeFormat;
				}
				set
				{
					this.dateTimeFormat = this.propertyManager.Set<string>(value, 1);
				}
			}

			protected override IOperand<double> OriginNumericOperandProtected
			{
				get
				{
					// Origin is wrapped as a DateTimeLeaf inside a ticks expression, so the
					// numeric origin uses the same units as ToNumeric.
					return new DateTimeTicks((DateTimeLeaf)Origin);
				}
			}

			protected override IOperand<double> SizeNumeric
			{
				get
				{
					// The size becomes a constant in ticks; a one-hour size gives 36,000,000,000.
					NumericLeaf numericLeaf = new NumericLeaf();
					numericLeaf.Value = (double)Size.Ticks;
					return numericLeaf;
				}
			}

			static FixedSizeIntervalGrouping()
			{
				// Names are given in the slot order of FormatIndexes, time span first.
				FixedSizeIntervalGrouping.DisplayFormatNames = new string[] { "TimeSpanDisplayFormat", "DateTimeDisplayFormat" };
			}

			protected override double ToNumeric(System.DateTime value)
			{
				// Ticks are 100-nanosecond units.
				return (double)value.Ticks;
			}

			protected override double ToNumericSize(System.TimeSpan value)
			{
				return (double)value.Ticks;
			}

			protected override System.DateTime FromNumeric(double value)
			{
				// Inverse of ToNumeric. The long cast drops any fraction toward zero, so 10.9
				// becomes 10 ticks.
				return new System.DateTime((long)value);
			}

			protected override IOperand<double> TOperandToNumeric(IOperand<System.DateTime> operand)
			{
				// Builds a conditional expression: a null date yields a null numeric leaf rather
				// than being converted to ticks, and any other date yields its ticks.
				NumericCondition numericCondition = new NumericCondition()
				{
					TestCondition = new DateTimeIsNull()
					{
						Operand = operand
					},
					TrueExpression = new NumericLeaf()
					{
						Value = null
					},
					FalseExpression = new DateTimeTicks()
					{
						Operand = operand
					}
				};
				return numericCondition;
			}

			protected override System.Windows.Forms.Control GetInputControlsInternal()
			{
				// The membership control gets this grouping as its GroupMembership so it can edit
				// its settings.
				FixedSizeIntervalMembershipControl control = new FixedSizeIntervalMembershipControl()
				{
					GroupMembership = this
				};
				return control;
			}
		}

		public partial class VariableSizeIntervalGrouping : DataField.VariableSizeIntervalGrouping<System.DateTime, System.TimeSpan>, IPropertyManagerContainer
		{
			/// <summary>
			/// Same names and order as in the fixed-size grouping, matching slots 0 and 1.
			/// </summary>
			private static readonly string[] DisplayFormatNames = new string[] { "TimeSpanDisplayFormat", "DateTimeDisplayFormat" };

			private string timeSpanFormat;

			/// <summary>
			/// Holds the slot-1 date time format, which is saved, loaded and reset here.
			/// </summary>
			private string cachedDateTimeFormat;

			private PropertyManager propertyManager = new PropertyManager(DisplayFormatNames, new int[0]);

			public string TimeSpanDisplayFormat
			{
				get
				{
					// Same lazy mapping as in the fixed-size grouping; here Day, Month and Year
					// are listed explicitly and lead to Day precision.
					if (string.IsNullOrEmpty(this.timeSpanFormat))
					{
						TimeSpanDataField timeSpanDataField = new TimeSpanDataField();
						DateTimeDataField.DateTimePrecision precision = ((DateTimeDataField)this.DataField).Precision;
						switch (precision)
						{
							case DateTimeDataField.DateTimePrecision.Hour:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Hour;
								break;
							}

							case DateTimeDataField.DateTimePrecision.Minute:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Minute;
								break;
							}

							case DateTimeDataField.DateTimePrecision.Day:
							case DateTimeDataField.DateTimePrecision.Month:
							case DateTimeDataField.DateTimePrecision.Year:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Day;
								break;
							}

							case DateTimeDataField.DateTimePrecision.Second:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Second;
								break;
							}

							case DateTimeDataField.DateTimePrecision.Millisecond:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Millisecond;
								break;
							}

							default:
							{
								timeSpanDataField.Precision = TimeSpanDataField.TimeSpanPrecision.Day;
								break;
							}
						}
						this.timeSpanFormat = timeSpanDataField.Format;
					}
					return this.timeSpanFormat;
				}
				set
				{
					this.timeSpanFormat = this.propertyManager.Set<string>(value, 0);
				}
			}

			private PropertyManager.ContainerCollection CreateContainerCollection()
			{
				return null;
			}

			[System.CLSCompliant(false)]
			protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
			{
				// Own state is written at the current level and index before the base class writes
				// at the next level with index 0. RestorePropertyManagers reads in the same order,
				// so the two sequences must stay in step.
				this.propertyManager.SaveState(savedPropertyManagers, level, index);
				base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
				// The reported flags combine the base class's state with this grouping's own
				// slots.
				isAnyPropertySet = isAnyPropertySet | this.propertyManager.IsAnySet;
				isAnyPropertyDirty = isAnyPropertyDirty | this.propertyManager.IsAnyDirty;
			}

			[System.CLSCompliant(false)]
			protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
			{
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

			[System.CLSCompliant(false)]
			protected override void Save(IPersistWriter writer)
			{
				// The base class is written first, then the manager's state, then each format only
				// when its slot should be serialized; Load reads the same sequence.
				base.Save(writer);
				this.propertyManager.Save(writer);
				if (this.propertyManager.ShouldSerialize(writer, 0))
				{
					writer.Write("TimeSpanDisplayFormat", this.timeSpanFormat);
				}
				if (this.propertyManager.ShouldSerialize(writer, 1))
				{
					writer.Write("DateTimeDisplayFormat", this.cachedDateTimeFormat);
				}
			}

			[System.CLSCompliant(false)]
			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);
				this.propertyManager.Load(reader);
				// When bit 0 of the reader's Style is clear, a format missing from the stream is
				// reset to its default; when the bit is set, the current value is kept.
				bool resetMissing = ((int)reader.Style & 1) == 0;
				bool found = false;
				if (this.propertyManager.ShouldSerialize(reader, 0))
				{
					string str = null;
					found = reader.Read("TimeSpanDisplayFormat", ref str);
					if (found)
					{
						this.timeSpanFormat = this.propertyManager.Set<string>(str, 0);
					}
				}
				if (resetMissing && !found)
				{
					ResetTimeSpanDisplayFormat();
				}
				// Cleared so the outcome of the first property cannot decide whether the second
				// one is reset.
				found = false;
				if (this.propertyManager.ShouldSerialize(reader, 1))
				{
					string str1 = null;
					found = reader.Read("DateTimeDisplayFormat", ref str1);
					if (found)
					{
						this.cachedDateTimeFormat = this.propertyManager.Set<string>(str1, 1);
					}
				}
				if (resetMissing && !found)
				{
					ResetDateTimeDisplayFormat();
				}
			}

			/// <summary>
			/// Follows the ComponentModel ShouldSerialize/Reset naming pattern, which designers
			/// find by reflection.
			/// </summary>
			private bool ShouldSerializeTimeSpanDisplayFormat()
			{
				return this.propertyManager.IsSet(0);
			}

			[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
			public void ResetTimeSpanDisplayFormat()
			{
				// Reset clears slot 0 to null, so the getter computes the format again on its next
				// read.
				this.timeSpanFormat = this.propertyManager.Reset<string>(0, null);
			}

			private bool ShouldSerializeDateTimeDisplayFormat()
			{
				return this.propertyManager.IsSet(1);
			}

			[System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
			public void ResetDateTimeDisplayFormat()
			{
				this.cachedDateTimeFormat = this.propertyManager.Reset<string>(1, null);
			}

			protected override IOperand<double> OriginNumericOperandProtected
			{
				get
				{
					return new DateTimeTicks((DateTimeLeaf)Origin);
				}
			}

			public VariableSizeIntervalGrouping()
			{
				// The default origin is the smallest value of SQL Server's datetime type.
				Origin = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
			}

			protected override IOperand<double> TOperandToNumeric(IOperand<System.DateTime> operand)
			{
				// The null handling matches the fixed-size grouping, built here with constructor
				// overloads.
				return new NumericCondition()
				{
					TestCondition = new DateTimeIsNull(operand),
					TrueExpression = new NumericLeaf()
					{
						Value = null
					},
					FalseExpression = new DateTimeTicks(operand)
				};
			}
		}
	}
}
