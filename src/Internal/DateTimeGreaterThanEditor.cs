/*
 * Edits the "greater than" choice for date and time fields. SetConditionProtected accepts either
 * the level-aware DateTimeGreaterThanCondition or a plain GreaterThanCondition over DateTime. The
 * nested condition never builds its own comparison. It fills a "less than or equal" condition with
 * its field, value, level and Mandatory flag, then wraps that condition's tree in Not. The Level
 * property is persisted in two ways: through its property manager's binary state, nested one level
 * above the base, and by name through IPersistWriter.
 */
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Editor for the "greater than" choice on date and time fields. It produces
	/// DateTimeGreaterThanCondition, whose filter is the negation of "less than or equal" at the
	/// stored level.
	/// </summary>
	internal class DateTimeGreaterThanEditor : TypedConditionCreator<DateTimeGreaterThanEditor.DateTimeGreaterThanCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionGreaterThan; }
		}

		/// <summary>
		/// Returns false when the condition has neither type, and the editor is then left
		/// unchanged.
		/// </summary>
		protected override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
		{
			DateTimeGreaterThanCondition typed = condition as DateTimeGreaterThanCondition;

			if (typed == null)
			{
				// A plain DateTime condition carries only a value, so the level is kept.
				ConditionEditorBase.GreaterThanCondition<System.DateTime> plain = condition as ConditionEditorBase.GreaterThanCondition<System.DateTime>;

				if (plain == null)
					return false;

				SetValue((VariableDateTime)plain.Value);
				return true;
			}

			// Only the level-aware condition carries a level, so this is the only path that
			// changes the level drop-down.
			SetLevel(typed.Level);
			SetValue(typed.Value);
			return true;
		}

		/// <summary>
		/// Adds IDateTimeFilteringCondition
		/// </summary>
		internal sealed class DateTimeGreaterThanCondition : ConditionEditorBase.GreaterThanCondition<VariableDateTime>, IDateTimeFilteringCondition
		{
			/// <summary>
			/// The one tracked property sits at index 0, which is the index Load checks with
			/// ShouldSerialize.
			/// </summary>
			private static readonly string[] propertyNames = new string[] { "Level" };

			private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[1]);

			private DateTimeLevel level;

			public DateTimeLevel Level
			{
				get { return level; }
				set { level = value; }
			}

			protected override IOperand<bool> TreeProtected
			{
				get
				{
					// A new inner condition is built on each read, so the tree reflects the field,
					// value, level and Mandatory flag as they are at that moment.
					LessThanEqualConditionEditor3.DateTimeLessThanEqualCondition condition = new LessThanEqualConditionEditor3.DateTimeLessThanEqualCondition();

					condition.DataField = this.DataField;
					condition.Value = this.Value;
					condition.Level = this.Level;
					condition.Mandatory = this.Mandatory;

					// "Greater than" at a level is "not less than or equal" at that level.
					return new Not(condition.Tree);
				}
			}

			/// <summary>
			/// The Not tree already holds the inner condition's tree, so no separate field and
			/// value leaves are added.
			/// </summary>
			protected override bool ShowAddChildLeaves
			{
				get { return false; }
			}

			/// <summary>
			/// Saves its own state at the given level and index, then the base state at level + 1,
			/// index 0, so the two never share a slot. The results of both are combined with OR.
			/// RestorePropertyManagers reads the slots back in the same order.
			/// </summary>
			protected override void ResolveNestedProperties(System.IO.BinaryWriter writer, int level, int index, bool reverseOperations, out bool anySet, out bool anyDirty)
			{
				this.propertyManager.SaveState(writer, level, index);
				base.ResolveNestedProperties(writer, level + 1, 0, reverseOperations, out anySet, out anyDirty);
				anySet |= propertyManager.IsAnySet;
				anyDirty |= propertyManager.IsAnyDirty;
			}

			protected override void RestorePropertyManagers(System.IO.BinaryReader reader, int level, int index, bool reverseOperations)
			{
				this.propertyManager.RestoreFromState(reader, level, index);
				base.RestorePropertyManagers(reader, level + 1, 0, reverseOperations);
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
				// Written as the enum's underlying value together with its type, which is how Load
				// reads it back by name.
				writer.WriteEnum("Level", (ulong)Level, typeof(DateTimeLevel));
			}

			protected override void Load(IPersistReader reader)
			{
				base.Load(reader);
				this.propertyManager.Load(reader);

				// When the low bit of the reader's style is clear and no level is read, Level
				// falls back to ExactTime. When the bit is set, a missing level keeps the current
				// value.
				bool resetUnloaded = ((int)reader.Style & 1) == 0;
				bool loaded = false;

				if (this.propertyManager.ShouldSerialize(reader, 0))
				{
					DateTimeLevel loadedLevel = (DateTimeLevel)reader.ReadEnum("Level", typeof(DateTimeLevel), out loaded);
					if (loaded)
						Level = loadedLevel;
				}

				if (resetUnloaded && !loaded)
					Level = DateTimeLevel.ExactTime;
			}
		}
	}
}
