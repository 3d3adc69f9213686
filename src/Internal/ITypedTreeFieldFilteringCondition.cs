using System;

using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Defines the methods for comparing a value in a field of a data record to a user-defined constant.
	/// </summary>
	/// <typeparam name="T">
	/// Type of the user-defined constant.
	/// </typeparam>
	public interface ITypedTreeFieldFilteringCondition<T>:ITreeFieldFilteringCondition
	{
		/// <summary>
		/// Gets or sets the user-defined value.
		/// </summary>
		T Value
		{
			// The constant the field is compared with.
			get;
			// Changing it changes which rows pass the condition.
			set;
		}	
	}
}
