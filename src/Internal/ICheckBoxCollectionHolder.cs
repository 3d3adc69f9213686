/*
 * Internal contract, shaped like the one above, exposing a read-only array of WinForms check
 * boxes.
 */
using System.Windows.Forms;

namespace SysaVo.WinForms.Data.Internal
{
	internal interface ICheckBoxCollectionHolder
	{
		CheckBox[] CheckBoxes
		{
			get;
		}
	}
}
