/*
 * A negated filter on a data field: its boolean tree is Not wrapped around the tree of a
 * day-of-week condition built lazily from DataField, and the per-index get, set and selected-index
 * calls pass straight to that inner condition. State travels two ways. The binary path writes its
 * own property manager, then the base at startIndex + 1, sub-index 0, then the inner condition at
 * sub-index 1, and restoring follows the same order. The named persist writer and reader path goes
 * base, property manager, inner object, and Load reads in that order too. Dirty tracking runs on
 * the base first, then on the inner container.
 */
using SysaVo.WinForms.Data;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Internal;
using System.Collections.Generic;
using System.IO;
namespace SysaVo.WinForms.Data.Internal
{
internal partial class FieldConditionEditor : ConditionEditorBase, ICheckBoxCollectionHolder
{
    internal sealed partial class NegatedFieldCondition : TreeFieldFilteringCondition, IPropertyManagerContainer
    {
        static NegatedFieldCondition()
        {
            // The single sub-property name is shared by every instance; its position 0 is the
            // index Load checks with ShouldSerialize.
            _subProperties = new string[] { "InnerCondition" };
        }

        private NegatedFieldCondition()
        {
            // The int array has length one, one slot for the single sub-property name.
            _propertyManager = new PropertyManager(_subProperties, new int[1]);
        }

        public NegatedFieldCondition(DataField dataField)
            : base(dataField)
        {
            _propertyManager = new PropertyManager(_subProperties, new int[1]);
        }

        private static string[] _subProperties;
        private PropertyManager _propertyManager;
        /// <summary>
        /// Stays null until GetInnerCondition creates it or Load reads one, and Load can set it
        /// back to null.
        /// </summary>
        private DayOfWeekConditionEditor.DayOfWeekCondition _innerCondition;

        private DayOfWeekConditionEditor.DayOfWeekCondition GetInnerCondition()
        {
            // The inner condition is built from the DataField in effect at the first call, then
            // reused.
            if (_innerCondition == null)
                _innerCondition = new DayOfWeekConditionEditor.DayOfWeekCondition(DataField);

            return _innerCondition;
        }

        /// <summary>
        /// The negation is expressed by wrapping the inner tree in Not; the tree is complete, so
        /// ShowAddChildLeaves stays false and no field and value leaves are added.
        /// </summary>
        protected override IOperand<bool> TreeProtected
        {
            // A new Not is built on every read, around whatever tree the inner condition holds at
            // that moment.
            get { return new Not(GetInnerCondition().Tree); }
        }

        protected override bool ShowAddChildLeaves
        {
            get { return false; }
        }

        protected override void AddChildLeaves(IOperand<bool> not)
        {
        }

        /// <summary>
        /// The index goes unchanged to the inner condition, which also gets created here if it is
        /// missing.
        /// </summary>
        public bool GetItem(int handleIndex)
        {
            return GetInnerCondition().IsDaySelected(handleIndex);
        }

        public void SetItem(int handleIndex, bool value)
        {
            GetInnerCondition().SetDaySelected(handleIndex, value);
        }

        public List<int> GetChildIndexes()
        {
            return GetInnerCondition().GetSelectedDayIndexes();
        }

        private PropertyManager.ContainerCollection CreateContainers()
        {
            // This reads the field directly, so it wraps whatever is there, null included, without
            // creating an inner condition; a new collection is built on each call.
            PropertyManager.ContainerCollection containers = new PropertyManager.ContainerCollection(1);

            containers.Add(_innerCondition, 0);

            return containers;
        }

        protected override void ResolveNestedProperties(BinaryWriter writer, int startIndex, int propertyIndex, bool ignoreDefaultValues,
                                                     out bool shouldResetDefaultValues, out bool isDefaultValue)
        {
            // Own state is written at the caller's indexes before anything nested, which sits one
            // level deeper at startIndex + 1.
            _propertyManager.SaveState(writer, startIndex, propertyIndex);

            // The flags set by the base are then handed by ref to the inner container, which can
            // change them.
            base.ResolveNestedProperties(writer, startIndex + 1, 0, ignoreDefaultValues,
                                         out shouldResetDefaultValues, out isDefaultValue);

            CreateContainers().ResolveNestedProperties(ref _propertyManager,
                writer, startIndex + 1, 1, ignoreDefaultValues,
                ref shouldResetDefaultValues, ref isDefaultValue);
        }

        protected override void RestorePropertyManagers(BinaryReader reader, int startIndex, int propertyIndex,
                                                        bool matchPartial)
        {
            _propertyManager.RestoreFromState(reader, startIndex, propertyIndex);

            // Mirrors ResolveNestedProperties: own state first, then base at sub-index 0, then the
            // inner condition at sub-index 1.
            base.RestorePropertyManagers(reader, startIndex + 1, 0, matchPartial);

            // Sub-index 1 and startIndex + 1 must match the values used when writing, or the inner
            // state is read into the wrong slot.
            CreateContainers().RestorePropertyManagers(ref _propertyManager, reader, startIndex + 1, 1, matchPartial);
        }

        void IPropertyManagerContainer.RestorePropertyManagers(BinaryReader reader, int startIndex, int propertyIndex,
                                                               bool matchPartial)
        {
            // Interface callers reach the same override, so they get the same restore order.
            RestorePropertyManagers(reader, startIndex, propertyIndex, matchPartial);
        }

        protected override void ResetDirty()
        {
            base.ResetDirty();

            // The base is cleared first, then the inner condition's dirty state.
            CreateContainers().ResetDirty(ref _propertyManager);
        }

        void IPropertyManagerContainer.ResetDirty()
        {
            ResetDirty();
        }

        protected override void MakeSetDirty()
        {
            base.MakeSetDirty();

            CreateContainers().MakeSetDirty(ref _propertyManager);
        }

        void IPropertyManagerContainer.MakeSetDirty()
        {
            MakeSetDirty();
        }

        protected override void Save(IPersistWriter writer)
        {
            base.Save(writer);

            // Load reads in this same order, so the two methods have to change together.
            _propertyManager.Save(writer);

            // This writes the field as it is, which may be null if the inner condition was never
            // created.
            writer.WriteObject("InnerCondition", _innerCondition, typeof (DayOfWeekConditionEditor.DayOfWeekCondition));
        }

        protected override void Load(IPersistReader reader)
        {
            base.Load(reader);

            _propertyManager.Load(reader);

            // Without ApplyProperties (a full load) an inner condition not read is dropped.
            bool readAsReference = (((IPersistBase)reader).Style & PersistStyle.ApplyProperties) == 0;
            bool read = false;

            // Index 0 is the InnerCondition sub-property; if the manager says not to read it,
            // nothing is read.
            if (_propertyManager.ShouldSerialize(reader, 0))
            {
                DayOfWeekConditionEditor.DayOfWeekCondition temp =
                    (DayOfWeekConditionEditor.DayOfWeekCondition)
                    reader.ReadObject("InnerCondition", _innerCondition, typeof (DayOfWeekConditionEditor.DayOfWeekCondition), out read);

                // When nothing is read, the current inner condition is kept here.
                if (read)
                    _innerCondition = temp;
            }

            // Under reference reading, when no inner condition was read, the inner condition is
            // dropped; the next GetInnerCondition call then builds a fresh one from
            // DataField.
            if (readAsReference && !read)
                _innerCondition = null;
        }
    }
}
}
