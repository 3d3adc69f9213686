/*
 * Wraps a DayOfWeekConditionEditor so that its seven day boxes define a NegatedFieldCondition
 * instead of a DayOfWeekCondition. Box state is read and written by index through the inner
 * editor's CreateDayCheckBoxes. The inner editor's ConditionChanged is forwarded as this editor's
 * own.
 */
using System.Windows.Forms;
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
   internal partial class FieldConditionEditor : ConditionEditorBase, ICheckBoxCollectionHolder
   {
      DayOfWeekConditionEditor dayEditor;

      public FieldConditionEditor()
      {
         dayEditor = new DayOfWeekConditionEditor();
         AutoSize = true; 
         AutoSizeMode = AutoSizeMode.GrowAndShrink;
         // Forwarding tells listeners of this editor when the All box or a day box changes.
         dayEditor.ConditionChanged += OnEditorConditionChanged;
         Controls.Add(dayEditor);
      }

      CheckBox[] ICheckBoxCollectionHolder.CheckBoxes
      {
         get { return dayEditor.CreateDayCheckBoxes; }
      }

      public override string DisplayString
      {
         get { return Resources.FilterConditionNotDayOfWeek; }
      }

      protected override ITreeFieldFilteringCondition CreateCondition()
      {
         var condition = new NegatedFieldCondition(DataField);
         for (int idx = 0; idx < 7; idx++)
            condition.SetItem(idx, dayEditor.CreateDayCheckBoxes[idx].Checked);

         return condition;
      }


      protected override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
      {
         var cond = condition as NegatedFieldCondition;
         // Other condition types return false with the boxes unchanged.
         if (cond == null)
            return false;

         for (int idx = 0; idx < 7; idx++)
            dayEditor.CreateDayCheckBoxes[idx].Checked = cond.GetItem(idx);

         return true;
      }

      protected override void CopyValuesProtected(ConditionEditorBase editor)
      {
         // Delegates so the copy follows the inner editor's index-by-index rules.
         dayEditor.CopyValues(editor);
      }

      void OnEditorConditionChanged(object sender, ConditionChangedEventArgs e)
      {
         OnConditionChanged(e);
      }
   }
}
