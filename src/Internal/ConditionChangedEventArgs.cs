/*
 * Holds no data and exposes one shared instance through a static property.
 */
namespace SysaVo.WinForms.Data.Internal
{
    public sealed class ConditionChangedEventArgs
    {
        private static ConditionChangedEventArgs empty;
        /// <summary>
        /// Created on the first read, then reused for every later read.
        /// </summary>
        public static ConditionChangedEventArgs Empty { get { if (empty == null) empty = new ConditionChangedEventArgs(); return empty; } }
    }
}
