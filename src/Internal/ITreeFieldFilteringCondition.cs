using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the methods for comparing a value in a field of a data record to a constant.
	/// </summary>
	public interface ITreeFieldFilteringCondition:ITreeFilteringCondition
	{
		/// <summary>
		/// Gets the data field in which a constant is stored.
		/// </summary>
		DataField DataField
		{
			// The field whose value the constant is compared against.
			get;
		}	
		
		/// <summary>
		/// Gets or sets a value indicating if all fields the condition uses 
		/// must contain non-null value for a data row to pass the condition check.
		/// </summary>
		/// <remarks>
		/// For <see cref="ComparisonCondition{T}"/> and its derivatives if both fields
		/// the comparison is performed on are null - the condition returns true regardless 
		/// of whether the data row is mandatory or not.
		/// </remarks>
		bool Mandatory
		{
			// When true, a row with null in a used field fails. When both compared fields are
			// null, a comparison condition still passes.
			get;
			// Changing it alters how rows containing nulls are filtered.
			set;
		}
	}
}
