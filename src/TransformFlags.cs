/*
 * Four internal bit flags that combine with bitwise OR; for example, First | Third gives 5.
 */
using System;

namespace SysaVo.WinForms.Data
{
	[Flags]
	internal enum TransformFlags
	{
		First = 1,
		Second = 2,
		Third = 4,
		Fourth = 8,
	}
}
