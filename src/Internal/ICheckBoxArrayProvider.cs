/*
 * Internal contract that exposes an array of WinForms check boxes through a read-only property.
 */
using System.Windows.Forms;

namespace SysaVo.WinForms.Data.Internal
{
	internal interface ICheckBoxArrayProvider
	{
		CheckBox[] CheckBoxes
		{
			get;
		}
	}
}
