using System.Collections.Generic;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// The list of <see cref="TreeFieldFilteringConditionContainer"/> objects.
	/// </summary>
	internal sealed class ContainerList : List<TreeFieldFilteringConditionContainer>
	{
	}
}
