/*
 * Implicit conversions wrap a string constant or a StringDataField in a new StringLeaf by
 * assigning it to Value.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class StringLeaf : LeafOperand<string, StringDataField>
	{
		public static implicit operator StringLeaf(string value)
		{
			return new StringLeaf {Value = value};
		}

		public static implicit operator StringLeaf(StringDataField field)
		{
			return new StringLeaf { Value = field };
		}
	}
}
