/*
 * Implicit conversions wrap a double constant or a NumericDataField in a new NumericLeaf by
 * assigning it to Value.
 */
namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class NumericLeaf : LeafOperand<double, NumericDataField>
	{
		public static implicit operator NumericLeaf(double value)
		{
			return new NumericLeaf {Value = value};
		}

		public static implicit operator NumericLeaf(NumericDataField field)
		{
			return new NumericLeaf { Value = field };
		}
	}
}
