/*
 * Holds filter conditions per data field and combines them into one cached boolean expression tree
 * that is evaluated against data rows. Create turns any incoming condition into such a collection.
 * The indexer adds a FieldFiltering for a field on first request and subscribes to its change
 * event, and any change clears the cached tree so the next Tree read rebuilds it. The conditions
 * dictionary is registered with a property manager, which drives saving, loading and dirty
 * tracking through the IPersistable and IPropertyManagerContainer members.
 */
using System;
using System.ComponentModel;
using System.IO;
using S = SysaVo.WinForms;
using Expressions = SysaVo.WinForms.Data.Expressions;

namespace SysaVo.WinForms.Data.Internal
{
  [
  EditorBrowsable(EditorBrowsableState.Never)
  ]

  public abstract class FilterConditionCollection:
    S::Internal.IPersistable,
    Expressions::IFilteringCondition,
    S::Internal.IPropertyManagerContainer
  {
    #region Fields

    /// <summary>
    /// The single managed property; its position 0 matches DefaultConstants.Zero, which is used as
    /// its index in every property manager call.
    /// </summary>
    private static readonly string[] propertyNames = new string[] {"ConditionsByField"};

    private S::Internal.PropertyManager propertyManager = new S::Internal.PropertyManager (propertyNames, new int[0]);

    #endregion

    #region Construction

    internal FilterConditionCollection ()
    {
      // BuildTree returns this when no condition contributes an operand, so an empty filter lets
      // every row pass.
      alwaysTrue = new Expressions::BooleanLeaf () { Value = true };
    }

    #endregion

    #region Operations

    /// <summary>
    /// Chooses the wrapper by condition type. Null yields an empty AND tree collection, and an
    /// existing collection is returned unchanged. A tree condition is first split into per-field
    /// conditions by FilterConditionBuilder. Any other condition is wrapped in
    /// AndFilteringCondition.
    /// </summary>
    public static FilterConditionCollection Create (Expressions::IFilteringCondition condition,
      S::Internal.IIndexableEnumerable <DataField> fields)
    {
      if (condition == null)
        return new AndTreeFilteringCondition ();

      {
        var collection = condition as FilterConditionCollection;

        if (collection != null)
          return collection;
      }

      {
        var filter = condition as Expressions::ITreeFilteringCondition;

        if (filter != null)
        {
          FilterConditionCollection collection = new AndTreeFilteringCondition ();

          // TryBuildFilter can replace collection through the ref argument; when it fails, the
          // whole tree is kept inside a new AndTreeFilteringCondition instead.
          return FilterConditionBuilder.TryBuildFilter (filter.Tree, fields, ref collection) ? collection : new AndTreeFilteringCondition (filter);
        }
      }

      return new AndFilteringCondition (condition);
    }

    #endregion

    #region domain specific

    #region Properties

    private FieldFilteringDictionary ConditionsByField
    {
      // Created on first access and registered with the property manager under index zero, so once
      // this getter has run the backing field is set.
      get {return conditionsByField ?? (conditionsByField = propertyManager.Set (new FieldFilteringDictionary (), DefaultConstants.Zero));}
    }

    #endregion

    #region Operations

    /// <summary>
    /// Subscribes to the loaded FieldFiltering entries, which the indexer only does for entries it
    /// creates itself.
    /// </summary>
    private void AttachConditionEvents (S::Internal.IPersistReader reader)
    {
      #region Attach Events

      foreach (var condition in ConditionsByField)
        condition.ConditionsChanged += OnConditionChanged;

      #endregion
    }

    private void OnConditionChanged (object sender, EventArgs e)
    {
      // Clearing the cache makes the next Tree read call BuildTree with the current conditions.
      tree = null;

      var handler = ConditionsChanged;

      if (handler != null)
        handler (this, EventArgs.Empty);
    }

    #endregion

    #region State

    /// <summary>
    /// Mandatory conditions of enabled fields are ANDed together, optional ones are ORed together,
    /// and the two groups are then ANDed. For example, mandatory A and B with optional C and D give
    /// (A and B) and (C or D). Fields whose FilterOn is false add nothing.
    /// </summary>
    private void BuildTree ()
    {
      Expressions::IOperand <bool> result1 = null,
        result2 = null;

      foreach (var cond in ConditionsByField)
      {
        if (!cond.FilterOn)
          continue;

        var conditions = cond.Conditions;

        for (var i = 0; i < conditions.Count; i ++)
        {
          var condTree = conditions [i].Tree;

          if (conditions [i].Mandatory)
            result1 = OperandTreeHelper.CombineOperands <Expressions::And> (result1, condTree);
          else
            result2 = OperandTreeHelper.CombineOperands <Expressions::Or> (result2, condTree);
        }
      }

      // If the combination comes back null, as when no condition was collected, alwaysTrue is used
      // instead.
      tree = OperandTreeHelper.CombineOperands <Expressions::And> (result1, result2) ?? alwaysTrue;
    }

    #endregion

    #endregion

    #region Public

    #region Properties

    public FieldFiltering this [DataField field]
    {
      get
      {
        // Looks up by field ID, the same key FieldFilteringDictionary derives from each entry; a
        // null result is treated as having no entry yet.
        var condition = ConditionsByField [field.ID];

        if (condition == null)
        {
          condition = new FieldFiltering (field);

          // Subscribed before the entry is added, so later edits to the new entry clear the cached
          // tree.
          condition.ConditionsChanged += OnConditionChanged;

          ConditionsByField.Add (condition);
        }

        return condition;
      }
    }

    #endregion

    #region Events

    public event EventHandler ConditionsChanged;

    #endregion

    #region Abstract Methods implementation

    protected virtual Expressions::IOperand <bool> Tree
    {
      get
      {
        if (tree == null)
          BuildTree ();

        return tree;
      }
    }

    /// <summary>
    /// Binds the cached tree to the given field collection, then evaluates the row with the same
    /// cached tree, building it first if needed.
    /// </summary>
    public virtual bool Evaluate (object dataRow, DataFieldCollection dataFields)
    {
      Tree.UpdateDataFields (dataFields);

      return Tree.GetTypedValue (dataRow);
    }

    #endregion

    #region Notifications

    #region Composed Properties

    private S::Internal.PropertyManager.ContainerCollection GetContainers ()
    {
      var containers = new S::Internal.PropertyManager.ContainerCollection (1);

      // Passes the backing field rather than ConditionsByField, so collecting containers does not
      // create the dictionary.
      containers.Add ((S::Internal.IPropertyManagerContainer) conditionsByField, DefaultConstants.Zero);

      return containers;
    }

    void S::Internal.IPropertyManagerContainer.ResolveNestedProperties (BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations,
      out bool isAnyPropertySet, out bool isAnyPropertyDirty)
    {
      ResolveNestedProperties (savedPropertyManagers, level, index, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
    }

    [
    CLSCompliant (false)
    ]

    protected virtual void ResolveNestedProperties (BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations,
      out bool isAnyPropertySet, out bool isAnyPropertyDirty)
    {
      // Saves this manager's state at the given level first; nested containers are then handled
      // one level deeper, starting at index zero.
      propertyManager.SaveState (savedPropertyManagers, level, index);

      isAnyPropertyDirty = isAnyPropertySet = false;

      GetContainers ().ResolveNestedProperties (ref propertyManager, savedPropertyManagers, level + 1, 0, reverseOperations,
        ref isAnyPropertySet, ref isAnyPropertyDirty);
    }

    void S::Internal.IPropertyManagerContainer.RestorePropertyManagers (BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
    {
      RestorePropertyManagers (savedPropertyManagers, level, index, reverseOperations);
    }

    [
    CLSCompliant (false)
    ]

    protected virtual void RestorePropertyManagers (BinaryReader savedPropertyManagers, int level, int index,
      bool reverseOperations)
    {
      // Restores in the same order ResolveNestedProperties saved: own state first, then nested
      // containers at level + 1.
      propertyManager.RestoreFromState (savedPropertyManagers, level, index);

      GetContainers ().RestorePropertyManagers (ref propertyManager, savedPropertyManagers, level + 1, 0, reverseOperations);
    }

    void S::Internal.IPropertyManagerContainer.ResetDirty ()
    {
      ResetDirty ();
    }

    protected virtual void ResetDirty ()
    {
      GetContainers ().ResetDirty (ref propertyManager);
    }

    void S::Internal.IPropertyManagerContainer.MakeSetDirty ()
    {
      MakeSetDirty ();
    }

    protected virtual void MakeSetDirty ()
    {
      GetContainers ().MakeSetDirty (ref propertyManager);
    }

    #endregion

    #region I/O

    void S::Internal.IPersistable.Save (S::Internal.IPersistWriter writer)
    {
      Save (writer);
    }

    [
    CLSCompliant (false)
    ]

    protected virtual void Save (S::Internal.IPersistWriter writer)
    {
      propertyManager.Save (writer);

      // The dictionary is written only when the property manager reports that property zero should
      // be serialized.
      if (propertyManager.ShouldSerialize (writer, DefaultConstants.Zero))
        writer.WriteCollection ("ConditionsByField", conditionsByField,
          typeof (FieldFilteringDictionary), typeof (FieldFiltering));
    }

    void S::Internal.IPersistable.Load (S::Internal.IPersistReader reader)
    {
      Load (reader);
    }

    [
    CLSCompliant (false)
    ]

    protected virtual void Load (S::Internal.IPersistReader reader)
    {
      propertyManager.Load (reader);

      // full is true when the lowest bit of reader.Style is clear; only in that case is a
      // dictionary that was not read reset to its default below.
      var full = ((int) reader.Style & 1) == 0;
      var loaded = false;

      if (propertyManager.ShouldSerialize (reader, DefaultConstants.Zero))
      {
        var collection = (FieldFilteringDictionary) reader.ReadCollection ("ConditionsByField",
          conditionsByField, typeof (FieldFilteringDictionary), typeof (FieldFiltering), out loaded);

        // Registers the loaded dictionary with the property manager so it is tracked like one
        // created by the getter.
        if (loaded)
          conditionsByField = propertyManager.Set (collection, DefaultConstants.Zero);
      }

      if (full && !loaded)
        conditionsByField = propertyManager.Reset (DefaultConstants.Zero, (FieldFilteringDictionary) null);

      AttachConditionEvents (reader);

      // Drops any tree built from the conditions that were present before loading.
      tree = null;
    }

    #endregion

    #endregion

    #endregion

    #region Fields

    private Expressions::BooleanLeaf alwaysTrue;
    private Expressions::IOperand <bool> tree;
    private FieldFilteringDictionary conditionsByField;

    #endregion

    #region Nested classes

    /// <summary>
    /// Keys each entry by its field's ID, which the indexer's lookup relies on; a null value gets a
    /// null key.
    /// </summary>
    sealed class FieldFilteringDictionary: S::Internal.OrderedDictionary <string, FieldFiltering>
    {
      protected override string GetKeyFromValue (FieldFiltering value)
      {
        return value == null ? null : value.DataField.ID;
      }
    }

    #endregion

    #region Nested types

    static class DefaultConstants
    {
      public const int Zero = 0;
    }

    #endregion
  }
}
