using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the methods for comparing a date/time field of a data record to a variable date/time constant.
	/// </summary>
	public interface IDateTimeFilteringCondition : ITypedTreeFieldFilteringCondition<VariableDateTime>
	{
		/// <summary>
		/// Gets or sets the date/time level of the comparison.
		/// </summary>
		DateTimeLevel Level
		{
			// Selects which date/time parts are compared, from exact time down to year.
			get;
			// Changing the level changes which rows match the same Value.
			set;
		}
	}
}
