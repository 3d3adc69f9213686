namespace SysaVo.WinForms.Internal.UI
{
	/// <summary>
	/// One entry of a DropDownImageButton: the text shown and the value it stands for.
	/// </summary>
	public class DropDownButtonOption
	{
		public DropDownButtonOption()
		{
		}

		public object Value { get; set; }

		public string Text { get; set; }
	}
}
