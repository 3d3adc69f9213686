/*
 * Builds a date-time condition of type T from the current DataField and InternalValue, and also
 * copies Level when the instance implements IDateTimeFilteringCondition.
 */
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
   internal abstract class TypedConditionCreator<T> : FieldConditionBase
      where T : TypedTreeFieldFilteringCondition<VariableDateTime>, new()
   {
      protected sealed override ITreeFieldFilteringCondition CreateCondition()
      {
         T condition = new T()
         {
            DataField = DataField,
            Value = InternalValue
         };

         var cond = condition as IDateTimeFilteringCondition;
         if (cond != null)
            cond.Level = Level;

         return condition;
      }
   }
}
