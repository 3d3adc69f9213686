/*
 * Implicit conversions wrap a DateTime constant or a DateTimeDataField in a new DateTimeLeaf by
 * assigning it to Value.
 */
using System;

namespace SysaVo.WinForms.Data.Expressions
{
	public sealed class DateTimeLeaf : LeafOperand<DateTime, DateTimeDataField>
	{
		public static implicit operator DateTimeLeaf(DateTime value)
		{
			return new DateTimeLeaf { Value = value };
		}

		public static implicit operator DateTimeLeaf(DateTimeDataField field)
		{
			return new DateTimeLeaf { Value = field };
		}
	}
}
