/*
 * Provides a checkbox editor for a day-of-week filter condition, with seven day boxes and an All
 * box. The day boxes run from Sunday at index 0 to Saturday at index 6. CreateCondition reads the
 * boxes into a DayOfWeekCondition, and SetConditionProtected fills them from one.
 * CopyValuesProtected fills them from another ICheckBoxCollectionHolder by index. Two flags stop
 * the All box and the day boxes from re-triggering each other, so toggling All raises one
 * ConditionChanged instead of one per day.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
   [EditorBrowsable(EditorBrowsableState.Never)]
   internal partial class DayOfWeekConditionEditor : ConditionEditorBase, ICheckBoxCollectionHolder
   {
      /// <summary>
      /// Built on first use of CreateDayCheckBoxes; its order sets the index that every loop below
      /// uses.
      /// </summary>
      CheckBox[] dayCheckBoxes;
      /// <summary>
      /// True while OnAllCheckChanged rewrites the day boxes; it mutes day handling and
      /// ConditionChanged.
      /// </summary>
      bool isUpdatingDays;
      /// <summary>
      /// True while a day change clears All, so OnAllCheckChanged does not then clear every day.
      /// </summary>
      bool isUpdatingAll;
      IContainer components;
      CheckBox sundayCheck;
      FlowLayoutPanel daysPanel;
      CheckBox mondayCheck;
      CheckBox tuesdayCheck;
      CheckBox wednesdayCheck;
      CheckBox thursdayCheck;
      CheckBox fridayCheck;
      CheckBox saturdayCheck;
      CheckBox allCheck;

      public DayOfWeekConditionEditor()
      {
         InitializeComponent();
         // Runs after InitializeComponent, so the resource labels replace the designer texts.
         ApplyDayLabels();

         foreach (CheckBox checkBox in CreateDayCheckBoxes)
            checkBox.CheckedChanged += OnDayCheckChanged;
      }

      CheckBox[] ICheckBoxCollectionHolder.CheckBoxes
      {
         get { return CreateDayCheckBoxes; }
      }

      internal CheckBox[] CreateDayCheckBoxes
      {
         get
         {
            if (dayCheckBoxes == null)
               dayCheckBoxes = new CheckBox[] { sundayCheck, mondayCheck, tuesdayCheck, wednesdayCheck, thursdayCheck, fridayCheck, saturdayCheck };

            return dayCheckBoxes;
         }
      }

      void ApplyDayLabels()
      {
         sundayCheck.Text = Resources.DayOfWeekSunday;
         mondayCheck.Text = Resources.DayOfWeekMonday;
         tuesdayCheck.Text = Resources.DayOfWeekTuesday;
         wednesdayCheck.Text = Resources.DayOfWeekWednesday;
         thursdayCheck.Text = Resources.DayOfWeekThrursday;
         fridayCheck.Text = Resources.DayOfWeekFriday;
         saturdayCheck.Text = Resources.DayOfWeekSaturday;
         allCheck.Text = Resources.DayOfWeekAll;
      }

      protected override ITreeFieldFilteringCondition CreateCondition()
      {
         var condition = new DayOfWeekCondition(DataField);
         for (int idx = 0; idx < 7; idx++)
            condition.SetDaySelected(idx, CreateDayCheckBoxes[idx].Checked);

         return condition;
      }

      public override string DisplayString
      {
         get { return Resources.FilterConditionDayOfWeek; }
      }

      protected override bool SetConditionProtected(ITreeFieldFilteringCondition condition)
      {
         // Any other condition type returns false and leaves the boxes unchanged.
         DayOfWeekCondition dayOfWeekCondition = condition as DayOfWeekCondition;
         if (dayOfWeekCondition == null)
            return false;

         for (int idx = 0; idx < 7; idx++)
            CreateDayCheckBoxes[idx].Checked = dayOfWeekCondition.IsDaySelected(idx);

         return true;
      }

      protected override void CopyValuesProtected(ConditionEditorBase editor)
      {
         ICheckBoxCollectionHolder editorBase = editor as ICheckBoxCollectionHolder;
         if (editorBase == null)
            return;

         for (int idx = 0; idx < editorBase.CheckBoxes.Length; idx++)
         {
            CheckBox editorsCheckBox = editorBase.CheckBoxes[idx];
            CreateDayCheckBoxes[idx].Checked = editorsCheckBox.Checked;
         }
      }

      void OnDayCheckChanged(object sender, EventArgs e)
      {
         if (isUpdatingDays)
            return;

         // A manual day change unchecks All. For example, with everything checked, clearing Monday
         // clears All but leaves the other six days checked.
         isUpdatingAll = true;
         allCheck.Checked = false;
         isUpdatingAll = false;
         OnConditionChanged(ConditionChangedEventArgs.Empty);
      }

      private void OnAllCheckChanged(object sender, EventArgs e)
      {
         if (isUpdatingAll)
            return;

         // Checking All checks all seven days, and unchecking it clears them; the flag mutes each
         // day's handler so only the call below raises ConditionChanged.
         isUpdatingDays = true;
         foreach (CheckBox checkBox in CreateDayCheckBoxes)
            checkBox.Checked = allCheck.Checked;
         isUpdatingDays = false;

         OnConditionChanged(ConditionChangedEventArgs.Empty);
      }

      protected override void OnConditionChanged(ConditionChangedEventArgs args)
      {
         if (!isUpdatingDays)
             base.OnConditionChanged(args);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// ApplyDayLabels overwrites these designer texts; All is added to the top-down panel first,
      /// so it appears above the days.
      /// </summary>
      void InitializeComponent()
      {
         sundayCheck = new CheckBox();
         daysPanel = new FlowLayoutPanel();
         allCheck = new CheckBox();
         mondayCheck = new CheckBox();
         tuesdayCheck = new CheckBox();
         wednesdayCheck = new CheckBox();
         thursdayCheck = new CheckBox();
         fridayCheck = new CheckBox();
         saturdayCheck = new CheckBox();
         daysPanel.SuspendLayout();
         SuspendLayout();

         sundayCheck.AutoSize = true;
         sundayCheck.Location = new Point(3, 26);
         sundayCheck.Name = "m_checkSunday";
         sundayCheck.Size = new Size(62, 17);
         sundayCheck.TabIndex = 0;
         sundayCheck.Text = "Sunday";
         sundayCheck.UseVisualStyleBackColor = true;

         daysPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
         daysPanel.Controls.Add(allCheck);
         daysPanel.Controls.Add(sundayCheck);
         daysPanel.Controls.Add(mondayCheck);
         daysPanel.Controls.Add(tuesdayCheck);
         daysPanel.Controls.Add(wednesdayCheck);
         daysPanel.Controls.Add(thursdayCheck);
         daysPanel.Controls.Add(fridayCheck);
         daysPanel.Controls.Add(saturdayCheck);
         daysPanel.FlowDirection = FlowDirection.TopDown;
         daysPanel.Location = new Point(3, 3);
         daysPanel.Name = "flowLayoutPanel1";
         daysPanel.Size = new Size(164, 92);
         daysPanel.TabIndex = 1;

         allCheck.AutoSize = true;
         allCheck.Location = new Point(3, 3);
         allCheck.Name = "m_allCheck";
         allCheck.Size = new Size(37, 17);
         allCheck.TabIndex = 7;
         allCheck.Text = "All";
         allCheck.UseVisualStyleBackColor = true;
         allCheck.CheckedChanged += OnAllCheckChanged;

         mondayCheck.AutoSize = true;
         mondayCheck.Location = new Point(3, 49);
         mondayCheck.Name = "m_checkMonday";
         mondayCheck.Size = new Size(64, 17);
         mondayCheck.TabIndex = 1;
         mondayCheck.Text = "Monday";
         mondayCheck.UseVisualStyleBackColor = true;

         tuesdayCheck.AutoSize = true;
         tuesdayCheck.Location = new Point(3, 72);
         tuesdayCheck.Name = "m_checkTuesday";
         tuesdayCheck.Size = new Size(67, 17);
         tuesdayCheck.TabIndex = 2;
         tuesdayCheck.Text = "Tuesday";
         tuesdayCheck.UseVisualStyleBackColor = true;

         wednesdayCheck.AutoSize = true;
         wednesdayCheck.Location = new Point(76, 3);
         wednesdayCheck.Name = "m_checkWednesday";
         wednesdayCheck.Size = new Size(83, 17);
         wednesdayCheck.TabIndex = 3;
         wednesdayCheck.Text = "Wednesday";
         wednesdayCheck.UseVisualStyleBackColor = true;

         thursdayCheck.AutoSize = true;
         thursdayCheck.Location = new Point(76, 26);
         thursdayCheck.Name = "m_checkThursday";
         thursdayCheck.Size = new Size(70, 17);
         thursdayCheck.TabIndex = 4;
         thursdayCheck.Text = "Thursday";
         thursdayCheck.UseVisualStyleBackColor = true;

         fridayCheck.AutoSize = true;
         fridayCheck.Location = new Point(76, 49);
         fridayCheck.Name = "m_checkFriday";
         fridayCheck.Size = new Size(54, 17);
         fridayCheck.TabIndex = 5;
         fridayCheck.Text = "Friday";
         fridayCheck.UseVisualStyleBackColor = true;

         saturdayCheck.AutoSize = true;
         saturdayCheck.Location = new Point(76, 72);
         saturdayCheck.Name = "m_checkSaturday";
         saturdayCheck.Size = new Size(68, 17);
         saturdayCheck.TabIndex = 6;
         saturdayCheck.Text = "Saturday";
         saturdayCheck.UseVisualStyleBackColor = true;

         AutoSize = true;
         AutoSizeMode = AutoSizeMode.GrowAndShrink;
         Controls.Add(daysPanel);
         Name = "DateTimeDayOfWeekEditor";
         Size = new Size(170, 300);
         daysPanel.ResumeLayout(false);
         daysPanel.PerformLayout();
         ResumeLayout(false);
      }
   }
}
