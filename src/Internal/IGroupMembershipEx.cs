using System.Windows.Forms;

using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Extended group membership object interface. 
	/// </summary>
	public interface IGroupMembershipEx
	{
		/// <summary>
		/// Gets control which provides input of the condition.
		/// </summary>
		Control GetInputControls();
		/// <summary>
		/// Returns the modified condition defined by th left and right operands.
		/// </summary>
		IOperand<bool> CreateFilterCondition(ILeafOperand left, ILeafOperand right);
	}
}
