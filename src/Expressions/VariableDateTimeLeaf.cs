/*
 * Provides an expression-tree leaf whose value is a date worked out at read time from the machine
 * clock, moved forward or back by an offset, along with the bookkeeping that saves and restores
 * its three settings. Every setter, reset and load step routes its value through one
 * PropertyManager under a state code. Save writes only the properties the manager selects, and
 * Load reads them back in the same order. CreateContainers exposes the offset as a nested
 * container, so the binary state and dirty-flag calls reach it as well as the manager itself.
 */
using System;
using System.ComponentModel;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data.Expressions
{
    /// <summary>
    /// VariableDateTimeLeaf class.
    /// </summary>
    public sealed partial class VariableDateTimeLeaf : IPropertyManagerContainer, ILeafOperand, IPersistable, IOperand<DateTime>, IOperand
    {
        #region [====== OffsetDirection enum ======]
        /// <summary>
        /// Specifies the direction of the date calculation.
        /// </summary>
        public enum OffsetDirection
        {
            /// <summary>
            /// Calculation in the future
            /// </summary>
            Future      = 0,
            /// <summary>
            /// Calculation in the past
            /// </summary>
            Past        = 1
        }
        #endregion

        #region [====== VariableDateType enum ======]
        /// <summary>
        /// Specifies what machine-based factor is used to calculate the date.
        /// </summary>
        public enum VariableDateType
        {
            /// <summary>
            /// Today at midnight
            /// </summary>
            Today   = 0,
            /// <summary>
            /// Now
            /// </summary>
            Now     = 1,
            /// <summary>
            /// Fixed reference date
            /// </summary>
            Fixed   = 2
        }
        #endregion

        /// <summary>
        /// The codes line up with the order of propertyNames: First is Direction, Second is Offset
        /// and Third is DateType.
        /// </summary>
        private static class StateCodes
        {
            public const int First = 0;
            public const int Second = 1;
            public const int Third = 2;
        }

        private static readonly string[] propertyNames = new string[] { "Direction", "Offset", "DateType" };

        /// <summary>
        /// Until something is set, the enum fields hold their zero values, Future and Today, which
        /// are also the defaults the Reset methods use.
        /// </summary>
        private DateTimeSpan        offset;
        private OffsetDirection     direction;
        private VariableDateType    dateType;

        private PropertyManager propertyManager = new PropertyManager(propertyNames, new int[0]);

        /// <summary>
        /// Initialize a new instance of VariableDateTimeLeaf.
        /// </summary>
        public VariableDateTimeLeaf()
        {
        }

        #region [====== C: PropertyManager initialization ======]
        /// <summary>
        /// Only Offset is registered as a nested container, so Direction and DateType are handled
        /// by the manager alone. A new collection is built on each call from the offset current at
        /// that moment.
        /// </summary>
        private PropertyManager.ContainerCollection CreateContainers()
        {
            PropertyManager.ContainerCollection  containers = new PropertyManager.ContainerCollection(1);
            containers.Add(offset, StateCodes.Second);

            return containers;
        }
        #endregion

        #region [====== IPropertyManager handling ======]
        private void ResolveNestedProperties(System.IO.BinaryWriter writer, int version, int style, bool serialize, out bool bound, out bool hadProps)
        {
            // The manager's own state is written before the nested containers, at version + 1.
            // RestorePropertyManagers reads in the same order, so the two methods must change
            // together.
            propertyManager.SaveState(writer, version, style);

            // The out flags start at false, and only the nested call can turn them on through its
            // ref parameters.
            hadProps = bound = false;
            CreateContainers().ResolveNestedProperties(ref propertyManager, writer, version + 1, 0, serialize, ref bound, ref hadProps);
        }
        void IPropertyManagerContainer.ResolveNestedProperties(System.IO.BinaryWriter writer, int version, int style, bool serialize, out bool bound, out bool hadProps)
        {
            ResolveNestedProperties(writer, version, style, serialize, out bound, out hadProps);
        }

        private void RestorePropertyManagers(System.IO.BinaryReader reader, int version, int style, bool getValues)
        {
            // This mirrors ResolveNestedProperties: the manager's state is read first, then the
            // nested containers at version + 1.
            propertyManager.RestoreFromState(reader, version, style);

            CreateContainers().RestorePropertyManagers(ref propertyManager, reader, version + 1, 0, getValues);
        }
        void IPropertyManagerContainer.RestorePropertyManagers(System.IO.BinaryReader reader, int version, int style, bool getValues)
        {
            RestorePropertyManagers(reader, version, style, getValues);
        }

        private void ResetDirty()
        {
            CreateContainers().ResetDirty(ref propertyManager);
        }
        void IPropertyManagerContainer.ResetDirty()
        {
            ResetDirty();
        }

        private void MakeSetDirty()
        {
            CreateContainers().MakeSetDirty(ref propertyManager);
        }
        void IPropertyManagerContainer.MakeSetDirty()
        {
            MakeSetDirty();
        }
        #endregion

        #region [====== DL: Design Level serialization ======]
        void IPersistable.Save(IPersistWriter writer)
        {
            Save(writer);
        }
        private void Save(IPersistWriter writer)
        {
            // The manager's own data is written ahead of the property values, matching
            // propertyManager.Load at the start of Load.
            propertyManager.Save(writer);

            // Enums are stored as a number by way of int, so Past is written as 1.
            if (propertyManager.ShouldSerialize(writer, StateCodes.First))
                writer.WriteEnum("Direction", (ulong)(int)Direction, typeof(OffsetDirection));

            if (propertyManager.ShouldSerialize(writer, StateCodes.Second))
                writer.WriteObject("Offset", Offset, typeof(DateTimeSpan));

            if (propertyManager.ShouldSerialize(writer, StateCodes.Third))
                writer.WriteEnum("DateType", (ulong)(int)DateType, typeof(VariableDateType));
        }

        void IPersistable.Load(IPersistReader reader)
        {
            Load(reader);
        }
        private void Load(IPersistReader reader)
        {
            bool                      found;
            OffsetDirection           direction;
            DateTimeSpan              offsetVal;
            VariableDateType          dateType;

            propertyManager.Load(reader);
            // Without ApplyProperties the load replaces the whole state, and any property not read
            // falls back to its default. With ApplyProperties set, absent properties keep their
            // current values.
            bool    resetMissing = (((reader.Style & PersistStyle.ApplyProperties) == 0));

            // found is cleared before each property so that a hit on an earlier property cannot
            // stop a reset of this one.
            found = false;
            if (propertyManager.ShouldSerialize(reader, StateCodes.First))
            {
                direction = (OffsetDirection)reader.ReadEnum("Direction", typeof(OffsetDirection), out found);
                if (found)
                    Direction = direction;
            }
            // This also runs when ShouldSerialize skipped the read, because found then stays
            // false.
            if (resetMissing && !found)
                ResetDirection();

            found = false;
            if (propertyManager.ShouldSerialize(reader, StateCodes.Second))
            {
                // The current offset is passed to ReadObject alongside the property name.
                offsetVal = (DateTimeSpan)reader.ReadObject("Offset", offset, typeof(DateTimeSpan), out found);
                if (found)
                    Offset = offsetVal;
            }
            // Offset has no public Reset method, so it is reset here directly, with null passed as
            // the default.
            if (resetMissing && !found)
                offset = propertyManager.Reset<DateTimeSpan>(StateCodes.Second, null);

            found = false;
            if (propertyManager.ShouldSerialize(reader, StateCodes.Third))
            {
                dateType = (VariableDateType)reader.ReadEnum("DateType", typeof(VariableDateType), out found);
                if (found)
                    DateType = dateType;
            }
            if (resetMissing && !found)
                ResetDateType();
        }

        /// <summary>
        /// These ShouldSerialize and Reset pairs follow the .NET naming pattern that designers find
        /// by reflection. Both report whether the manager holds the property as set.
        /// </summary>
        private bool ShouldSerializeDirection()
        {
            return propertyManager.IsSet(StateCodes.First);
        }

        /// <summary>
        /// Resets the Direction property to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetDirection()
        {
            // Resetting stores Future through the manager and returns it into the field, so the
            // field and the manager stay in agreement.
            direction = propertyManager.Reset<OffsetDirection>(StateCodes.First, OffsetDirection.Future);
        }

        private bool ShouldSerializeDateType()
        {
            return propertyManager.IsSet(StateCodes.Third);
        }

        /// <summary>
        /// Resets the DateType property to its default value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ResetDateType()
        {
            // Today is the default, which makes Value start from midnight of the current day.
            dateType = propertyManager.Reset<VariableDateType>(StateCodes.Third, VariableDateType.Today);
        }
        #endregion
    }
}
