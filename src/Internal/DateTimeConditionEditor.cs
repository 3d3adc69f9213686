/*
 * Builds "greater than or equal" filter conditions on date-time fields, where Level sets how much
 * of each date is compared. The nested condition turns its field leaf and value into an expression
 * tree, picked by Level. The editor copies the value, and when it can the level, from an existing
 * condition. Level is kept in two ways: in binary property-manager state with numbered ids, and as
 * a named "Level" entry. Each has a save and restore pair that must keep the same order.
 */
namespace SysaVo.WinForms.Data.Internal {
  using System;
  using System.IO;
  using System.Windows.Forms;
  using SysaVo.WinForms.Data;
  using SysaVo.WinForms.Data.Expressions;
  using SysaVo.WinForms.Internal;
  using PropertyManager = SysaVo.WinForms.Internal.PropertyManager;

  internal partial class DateTimeConditionEditor : TypedConditionCreator<
                DateTimeConditionEditor.DateTimeFilteringCondition> {
    internal partial class DateTimeFilteringCondition : ConditionEditorBase.GreaterThanOrEqualCondition<
                                    VariableDateTime>, IDateTimeFilteringCondition {
      ///////////////////////////////////////////////////////////////////////////////////////////
      protected override IOperand<bool>   TreeProtected { get {
        // If Level matches none of the cases below, operand stays null and the property returns
        // null.
        IOperand<bool>    operand = null;

        switch (Level) {
        case DateTimeLevel.ExactTime: 
          DateTimeGreaterThanEqual exact = new DateTimeGreaterThanEqual();
          exact.LeftHandOperand = (DateTimeLeaf)FieldLeaf;
          exact.RightHandOperand = Value.GetLeaf();
          operand = exact;
          break;

        case DateTimeLevel.Time:
          // Both sides are wrapped in TimeOfDate, so only the time of day is compared. This case
          // takes the left side from DataField rather than FieldLeaf.
          operand = new DateTimeGreaterThanEqual(new TimeOfDate((DateTimeDataField)DataField), 
                                      new TimeOfDate(Value.GetLeaf()));
          break;

        case DateTimeLevel.Day:
          // Day builds the same tree as ExactTime: the field leaf against the value's leaf.
          DateTimeGreaterThanEqual dayCompare = new DateTimeGreaterThanEqual();
          dayCompare.LeftHandOperand = (DateTimeLeaf)FieldLeaf;
          dayCompare.RightHandOperand = Value.GetLeaf();
          operand = dayCompare;
          break;

        case DateTimeLevel.DayOfMonth:
          NumericGreaterThanEqual dom = new NumericGreaterThanEqual();
          DateTimeDayOfMonth dayOfMonth = new DateTimeDayOfMonth();
          dayOfMonth.Operand = (DateTimeLeaf)FieldLeaf;
          dom.LeftHandOperand = dayOfMonth;
          NumericLeaf dayLeaf = new NumericLeaf();
          // Only the day number is compared, so the month and year are ignored. For a value of the
          // 15th, a field of 20 January passes because 20 >= 15.
          dayLeaf.Value = (double)Value.Day;
          dom.RightHandOperand = dayLeaf;
          operand = dom;
          break;

        case DateTimeLevel.MonthOfYear:
          NumericGreaterThanEqual moy = new NumericGreaterThanEqual();
          DateTimeMonthOfYear monthOfYear = new DateTimeMonthOfYear();
          monthOfYear.Operand = (DateTimeLeaf)FieldLeaf;
          moy.LeftHandOperand = monthOfYear;
          NumericLeaf monthLeaf = new NumericLeaf();
          monthLeaf.Value = (double)Value.Month;
          moy.RightHandOperand = monthLeaf;
          operand = moy;
          break;

        case DateTimeLevel.Year:
          NumericGreaterThanEqual y = new NumericGreaterThanEqual();
          DateTimeYear year = new DateTimeYear();
          year.Operand = (DateTimeLeaf)FieldLeaf;
          y.LeftHandOperand = year;
          NumericLeaf yearLeaf = new NumericLeaf();
          // For a value in 2020, every date in 2020 or later passes, whatever its month or day.
          yearLeaf.Value = (double)Value.Year;
          y.RightHandOperand = yearLeaf;
          operand = y;
          break;

        // The year must be at least the value's year, and the month at least its month unless
        // the year is later. For a value of March 2020, April 2020 and February 2021 pass.
        case DateTimeLevel.MonthAndYear:
          And and = new And();
          NumericGreaterThanEqual moymy = new NumericGreaterThanEqual();
          DateTimeMonthOfYear monthOfYearMy = new DateTimeMonthOfYear();
          monthOfYearMy.Operand = (DateTimeLeaf)FieldLeaf;
          moymy.LeftHandOperand = monthOfYearMy;
          NumericLeaf monthLeafMy = new NumericLeaf();
          monthLeafMy.Value = (double)Value.Month;
          moymy.RightHandOperand = monthLeafMy;
          // Without the branch where the year is strictly greater, February 2021 would fail the
          // month test, because 2 >= 3 is false.
          and.LeftHandOperand = new Or(moymy, new NumericGreaterThan(new DateTimeYear((DateTimeLeaf)FieldLeaf), new NumericLeaf { Value = (double)Value.Year }));
          NumericGreaterThanEqual ymy = new NumericGreaterThanEqual();
          DateTimeYear yearMy = new DateTimeYear();
          yearMy.Operand = (DateTimeLeaf)FieldLeaf;
          ymy.LeftHandOperand = yearMy;
          NumericLeaf yearLeafMy = new NumericLeaf();
          yearLeafMy.Value = (double)Value.Year;
          ymy.RightHandOperand = yearLeafMy;
          // The year test on its own is the right side of the And, so dates before the value's
          // year fail even when their month is later.
          and.RightHandOperand = ymy;
          operand = and;
          break;
        }

        return operand;
      } }
      protected override bool ShowAddChildLeaves { get {
        return false;
      } }
      public override DataField DataField {
        get { return base.DataField; }
        set {
          base.DataField = value;
          // The cast throws if a field that is not a date-time field is assigned. With date-only
          // content, Level is forced to Day. Any other content type leaves Level as it was.
          DateTimeDataField dateTimeField = (DateTimeDataField)value;
          if (DateTimeDataField.DateTimeContent.Date == dateTimeField.ContentType) {
            Level = DateTimeLevel.Day;
          }
        }
      }
      #region IDateTimeFilteringCondition Members

      public DateTimeLevel   Level {
        get { return m_eLevel; }
        set { m_eLevel = value; }
      }

      /// <summary>
      /// The explicit interface member uses the same m_eLevel field, so both views always agree.
      /// </summary>
      DateTimeLevel   IDateTimeFilteringCondition.Level {
        get { return m_eLevel; }
        set { m_eLevel = value; }
      }

      #endregion
      //
#region property managers
private PropertyManager.ContainerCollection GetContainerCollection() {
  return null;
}
protected override void ResolveNestedProperties(
                       BinaryWriter writer, int id, int stylesMask, 
                       bool ignoreFlags, out bool anythingSet, out bool anythingDirty) {
  // The order of saved state is this condition's property manager under id, then the base state
  // under id + 1. RestorePropertyManagers reads it back in the same order and with the same ids, so the
  // two methods must change together.
  m_propertyManager.SaveState(writer, id, stylesMask);
  // The base state goes under id + 1 with a style mask of 0.
  base.ResolveNestedProperties(writer, id + 1, 0, 
                             ignoreFlags, out anythingSet, out anythingDirty);
  // The flags are ORed, so a true value from the base call is never cleared by this manager.
  anythingSet |= m_propertyManager.IsAnySet;
  anythingDirty |= m_propertyManager.IsAnyDirty;
}
protected override void RestorePropertyManagers(BinaryReader reader, int id, int stylesMask, 
                                                bool noNotify) {
  m_propertyManager.RestoreFromState(reader, id, stylesMask);
  // This uses the same id + 1 and mask 0 that ResolveNestedProperties used when saving.
  base.RestorePropertyManagers(reader, id + 1, 0, noNotify);
}
protected override void ResetDirty() {
  base.ResetDirty();
  m_propertyManager.ResetDirty();
}
protected override void MakeSetDirty() {
  base.MakeSetDirty();
  m_propertyManager.MakeSetDirty();
}
protected override void Save(IPersistWriter writer) {
  // The base data comes first, then the property manager, then "Level". Load reads them
  // in that same order.
  base.Save(writer);
  m_propertyManager.Save(writer);
  writer.WriteEnum("Level", (uint)Level, typeof(DateTimeLevel));
}
protected override void Load(IPersistReader reader) {
  base.Load(reader);
  m_propertyManager.Load(reader);
  // notEncrypted is true when the reader's style lacks the ApplyProperties flag.
  bool notEncrypted = 
    (0 == ((int)reader.Style & (int)PersistStyle.ApplyProperties));
  bool found = false;
  // "Level" is read only when the property manager reports that property index 0 should be
  // serialized.
  if (m_propertyManager.ShouldSerialize(reader, 0)) {
    DateTimeLevel level = (DateTimeLevel)reader.ReadEnum("Level", typeof(DateTimeLevel), out found);
    if (found) {
      Level = level;
    }
  }
  // Without ApplyProperties, a missing "Level" entry resets the level to ExactTime. With that
  // flag, the current level is kept.
  if (notEncrypted && !found) {
    Level = DateTimeLevel.ExactTime;
  }
}
//
PropertyManager m_propertyManager
              = new PropertyManager(s_propertyNames, new int[1]);
private static readonly string[] s_propertyNames  = 
                                  new string[1] {"Level"};
private DateTimeLevel m_eLevel;
#endregion
    }

    #region Resources

    public override string    DisplayString { get {
      return Resources.FilterConditionGreaterThanEqual;
    } }

    #endregion
    //
    protected override bool     SetConditionProtected(ITreeFieldFilteringCondition condition) {
      //
      DateTimeFilteringCondition c = condition as DateTimeFilteringCondition;
      // A condition of the same type gives both its value and its level.
      if (null != c) {
        SetValue(c.Value);
        SetLevel(c.Level);
        return true;
      }
      //
      ConditionEditorBase.GreaterThanOrEqualCondition<DateTime> v = 
                condition as ConditionEditorBase.GreaterThanOrEqualCondition<DateTime>;
      if (null != v) {
        // A plain DateTime greater-or-equal condition gives only its value, cast to
        // VariableDateTime. The level stays unchanged.
        SetValue((VariableDateTime)v.Value);
        return true;
      }
      //
      return false;
    }
  }
}
