using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Editor for the "less than" choice on date and time fields. It produces NotLessThanCondition,
	/// whose filter is the negation of "greater than or equal" at the stored level.
	/// </summary>
	internal class DateTimeLessThanEditor : TypedConditionCreator<DateTimeLessThanEditor.NotLessThanCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionLessThan; }
		}

		protected override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
		{
			if (condition == null)
				return false;

			NotLessThanCondition typed = condition as NotLessThanCondition;

			if (typed == null)
			{
				// Falls back to the plain LessThanCondition form. That type has no Level, so only
				// Value is taken and Level keeps its current setting.
				ConditionEditorBase.LessThanCondition<VariableDateTime> oldTyped = condition as ConditionEditorBase.LessThanCondition<VariableDateTime>;

				if (oldTyped == null)
					return false;

				this.Value = oldTyped.Value;

				return true;
			}

			this.Value = typed.Value;
			this.Level = typed.Level;

			return true;
		}

		/// <summary>
		/// Adds IDateTimeFilteringCondition
		/// </summary>
		internal sealed class NotLessThanCondition : ConditionEditorBase.LessThanCondition<VariableDateTime>, IDateTimeFilteringCondition
		{
			private static readonly string[] propertyNames;

			private PropertyManager propertyManager;

			private DateTimeLevel level;

			static NotLessThanCondition()
			{
				propertyNames = new string[] {
					"Level",
				};
			}

			public NotLessThanCondition()
			{
				this.propertyManager = new PropertyManager(propertyNames, new int[1]);
			}

			private PropertyManager.ContainerCollection PropertyManagerCollection()
			{
				return null;
			}

			protected override SysaVo.WinForms.Data.Expressions.IOperand<bool> TreeProtected
			{
				get
				{
					DateTimeConditionEditor.DateTimeFilteringCondition condition = new DateTimeConditionEditor.DateTimeFilteringCondition();

					condition.DataField = this.DataField;
					condition.Value = this.Value;
					// Read through the interface, which holds the stored level.
					condition.Level = ((IDateTimeFilteringCondition)this).Level;
					condition.Mandatory = this.Mandatory;

					// The date condition is "greater than or equal" at this level, so its negation
					// keeps the values below the given date at that level.
					return new SysaVo.WinForms.Data.Expressions.Not(condition.Tree);
				}
			}

			protected override bool ShowAddChildLeaves
			{
				get { return false; }
			}

			public override DataField DataField
			{
				get { return base.DataField; }
			}

			protected override void ResolveNestedProperties(System.IO.BinaryWriter writer, int codesCount, int propertiesCount, bool preserveValues, out bool anySet, out bool anyDirty)
			{
				this.propertyManager.SaveState(writer, codesCount, propertiesCount);
				// Nested properties start at codesCount + 1, one past the code used by this
				// property manager. RestorePropertyManagers must use the same offset.
				base.ResolveNestedProperties(writer, codesCount + 1, 0, preserveValues, out anySet, out anyDirty);

				// Either source counts, so the flags are true if the nested properties or the
				// property manager report a set or dirty value.
				anySet = anySet || propertyManager.IsAnySet;
				anyDirty = anyDirty || propertyManager.IsAnyDirty;
			}

			protected override void RestorePropertyManagers(System.IO.BinaryReader reader, int codesCount, int propertiesCount, bool ignoreValues)
			{
				this.propertyManager.RestoreFromState(reader, codesCount, propertiesCount);
				base.RestorePropertyManagers(reader, codesCount + 1, 0, ignoreValues);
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

			protected override void Save(IPersistWriter writer)
			{
				base.Save(writer);
				this.propertyManager.Save(writer);

				PersistStyle style = writer.Style;

				// Level is written separately, after the base state and the property manager, as
				// an enum under the name "Level".
				writer.WriteEnum("Level", (ulong)((IDateTimeFilteringCondition)this).Level, typeof(DateTimeLevel));
			}

			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);
				this.propertyManager.Load(reader);

				// Bit 0 clear means a full load, so a level absent from the input falls back to
				// ExactTime.
				bool resetUnloaded = ((int)reader.Style & 1) == 0;
				bool loaded = false;

				if (this.propertyManager.ShouldSerialize(reader, 0))
				{
					DateTimeLevel loadedLevel = (DateTimeLevel)reader.ReadEnum("Level", typeof(DateTimeLevel), out loaded);
					if (loaded)
						this.level = loadedLevel;
				}

				if (resetUnloaded && !loaded)
					this.level = DateTimeLevel.ExactTime;
			}

			public DateTimeLevel Level
			{
				get { return level; }
				set { level = value; }
			}

			DateTimeLevel IDateTimeFilteringCondition.Level
			{
				get { return level; }
				set{ level = value; }
			}
		}
	}
}
