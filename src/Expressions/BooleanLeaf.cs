/*
 * Implicit conversions let a bool constant or a BooleanDataField be written wherever a BooleanLeaf
 * is expected, wrapping it in a new leaf.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class BooleanLeaf : LeafOperand<bool, BooleanDataField> 
	{
		public static implicit operator BooleanLeaf(bool value)
		{
			return new BooleanLeaf {Value = value};
		}

		public static implicit operator BooleanLeaf(BooleanDataField field)
		{
			return new BooleanLeaf {Value = field};
		}
	}
}
