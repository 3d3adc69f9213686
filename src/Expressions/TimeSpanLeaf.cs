/*
 * Implicit conversions wrap a TimeSpan constant or a TimeSpanDataField in a new TimeSpanLeaf by
 * assigning it to Value, creating a fresh leaf each time.
 */
using System;

namespace SysaVo.WinForms.Data.Expressions
{
    public sealed class TimeSpanLeaf : LeafOperand<TimeSpan, TimeSpanDataField>
    {
        public static implicit operator TimeSpanLeaf(TimeSpan value)
        {
            return new TimeSpanLeaf {Value = value};
        }

        public static implicit operator TimeSpanLeaf(TimeSpanDataField field)
        {
            return new TimeSpanLeaf {Value = field};
        }
    }
}
