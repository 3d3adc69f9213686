using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Expressions.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	internal class NotEqualConditionEditor : StringConditionEditor<ConditionEditorBase.NotEqualCondition<string>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionNotEqual; }
		}
	}

	internal class LessThanConditionEditor : StringConditionEditor<ConditionEditorBase.LessThanCondition<string>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionLessThan; }
		}
	}

	internal class LessThanEqualConditionEditor : StringConditionEditor<ConditionEditorBase.LessThanOrEqualCondition<string>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionLessThanEqual; }
		}
	}

	internal class GreaterThanConditionEditor : StringConditionEditor<ConditionEditorBase.GreaterThanCondition<string>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionGreaterThan; }
		}
	}

	internal class GreaterThanEqualConditionEditor : StringConditionEditor<ConditionEditorBase.GreaterThanOrEqualCondition<string>>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionGreaterThanEqual; }
		}
	}

	internal class ContainsConditionEditor : StringConditionEditor<ContainsConditionEditor.StringContainsCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionContains; }
		}

		/// <summary>
		/// Matches rows whose field contains the value.
		/// </summary>
		internal class StringContainsCondition : TypedTreeFieldFilteringCondition<string>
		{
			protected override IOperand<bool> TreeProtected
			{
				get { return (IOperand<bool>)OperationBuilder.BuildOperation(OperationBase.Contains, typeof(string)); }
			}
		}
	}

	internal class NotContainsConditionEditor : StringConditionEditor<NotContainsConditionEditor.StringNotContainsCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionNotContains; }
		}

		/// <summary>
		/// Matches rows whose field does not contain the value. The tree is built whole, as Not
		/// over the "contains" tree, so no field and value leaves are added to it.
		/// </summary>
		internal class StringNotContainsCondition : TypedTreeFieldFilteringCondition<string>
		{
			protected override IOperand<bool> TreeProtected
			{
				get { return new Not(new ContainsConditionEditor.StringContainsCondition { DataField = DataField, Value = Value }.Tree); }
			}

			protected override bool ShowAddChildLeaves
			{
				get { return false; }
			}
		}
	}

	internal class StartsWithConditionEditor : StringConditionEditor<StartsWithConditionEditor.StringStartsWithCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionStarsWith; }
		}

		/// <summary>
		/// Matches rows whose field starts with the value.
		/// </summary>
		internal class StringStartsWithCondition : TypedTreeFieldFilteringCondition<string>
		{
			protected override IOperand<bool> TreeProtected
			{
				get { return (IOperand<bool>)OperationBuilder.BuildOperation(OperationBase.StartsWith, typeof(string)); }
			}
		}
	}

	internal class NotStartsWithConditionEditor : StringConditionEditor<NotStartsWithConditionEditor.StringNotStartsWithCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionNotStartsWith; }
		}

		/// <summary>
		/// Matches rows whose field does not start with the value; the tree is built whole.
		/// </summary>
		internal class StringNotStartsWithCondition : TypedTreeFieldFilteringCondition<string>
		{
			protected override IOperand<bool> TreeProtected
			{
				get { return new Not(new StartsWithConditionEditor.StringStartsWithCondition { DataField = DataField, Value = Value }.Tree); }
			}

			protected override bool ShowAddChildLeaves
			{
				get { return false; }
			}
		}
	}

	internal class EndsWithConditionEditor : StringConditionEditor<EndsWithConditionEditor.StringEndsWithCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionEndsWith; }
		}

		/// <summary>
		/// Matches rows whose field ends with the value.
		/// </summary>
		internal class StringEndsWithCondition : TypedTreeFieldFilteringCondition<string>
		{
			protected override IOperand<bool> TreeProtected
			{
				get { return (IOperand<bool>)OperationBuilder.BuildOperation(OperationBase.EndsWith, typeof(string)); }
			}
		}
	}

	internal class NotEndsWithConditionEditor : StringConditionEditor<NotEndsWithConditionEditor.StringNotEndsWithCondition>
	{
		public override string DisplayString
		{
			get { return Resources.FilterConditionNotEndsWith; }
		}

		/// <summary>
		/// Matches rows whose field does not end with the value; the tree is built whole.
		/// </summary>
		internal class StringNotEndsWithCondition : TypedTreeFieldFilteringCondition<string>
		{
			protected override IOperand<bool> TreeProtected
			{
				get { return new Not(new EndsWithConditionEditor.StringEndsWithCondition { DataField = DataField, Value = Value }.Tree); }
			}

			protected override bool ShowAddChildLeaves
			{
				get { return false; }
			}
		}
	}
}
