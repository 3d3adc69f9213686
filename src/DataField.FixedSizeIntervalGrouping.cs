/*
 * Groups data field values into intervals and persists the interval size. A nested group
 * definition fills the "From" and "To" macros of a group title with the interval bounds, and swaps
 * them for descending order. The fixed-size grouping maps each value to an interval of equal size
 * measured from an origin. It does this in two ways: directly in ComputeIntervalStart, and as an
 * operand tree for the grouping engine. Both use the same floor-and-epsilon formula rounded to
 * PrecisionDigits. Both groupings save and restore their own property-manager state at the given
 * level before handing level + 1 to the base class.
 */
using System;
using System.Globalization;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Collections;

using SysaVo.WinForms.Internal;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Data.Expressions;


namespace SysaVo.WinForms.Data
{
    public abstract partial class DataField : IPersistable, IStringIndexed, IComparer, IStringAmbient,
        IDataFieldEx, IPropertyManagerContainer
    {
        public abstract partial class IntervalGrouping<T> : EqualValueGrouping<T?>, IPropertyManagerContainer, IComparer
            where T : struct, IComparable<T>
        {
            internal partial class IntervalGroupDefinition : GroupDefinition
            {
                /// <summary>
                /// Only the "From" and "To" tokens are handled. Any other token leaves item exactly
                /// as it came in, which may be null. When a bound is rendered, an existing item is
                /// reused and a new TextItem is created only if none was passed.
                /// </summary>
                protected override void ExpandMacro(ref FormatStringExpander.IRenderableItem item, FormatStringExpander.Token from,
                    CultureInfo cultureInfo)
                {
                    string rendering = null;
                    switch(from.Value)
                    {
                        case "From":
                            // In descending order start is the upper bound and end the lower, so
                            // From shows the end and To shows the start to keep From as the lower
                            // bound.
                            rendering = ExpandFormat(GetSortDirection() == SortDirection.Ascending ? GetStart() : GetEnd());
                            break;

                        // Mirror of the From case, so To always renders the upper bound whichever
                        // direction the groups are sorted in.
                        case "To":
                            rendering = ExpandFormat(GetSortDirection() == SortDirection.Ascending ? GetEnd() : GetStart());
                            break;
                    }
                    if(rendering == null)
                        return;
                    if(item == null)
                        item = new FormatStringExpander.TextItem();
                    item.Value = rendering;
                }
            }

            private static class MacroStep
            {
                public const int Start = 0;
                public const int Literal = 1;
                public const int Format2 = 2;
                public const int Separator = 3;
                public const int End = 4;
            }
        }

        /// <summary>
        /// Splits values into intervals of one fixed Size starting at Origin. Subclasses supply how
        /// a TSize becomes a double, for direct computation, and as an operand, for the expression
        /// tree.
        /// </summary>
        public abstract class FixedSizeIntervalGrouping<TValue, TSize> : IntervalGrouping<TValue>, IPropertyManagerContainer
            where TValue : struct, IComparable<TValue>
        {
            /// <summary>
            /// The single persisted property name. Its position, index 0, is the index passed to
            /// Set and ShouldSerialize for Size.
            /// </summary>
            private static readonly string[] SerializedNames = new string[]
            {
                "Size"
            };
            private PropertyManager propertyManager = new PropertyManager(SerializedNames, new int[]
            {
                0
            });
            /// <summary>
            /// A default(TSize) value converts to a size of zero, which ComputeIntervalStart treats
            /// as a special case returning 0.
            /// </summary>
            private TSize sizeValue;

            /// <summary>
            /// Stands in for ToNumericSize(Size) inside the operand tree built by
            /// BuildIntervalExpression.
            /// </summary>
            protected abstract IOperand<double> SizeNumeric { get; }

            protected abstract double ToNumericSize(TSize value);

            private PropertyManager.ContainerCollection GetContainers()
            {
                PropertyManager.ContainerCollection containers;
                containers = null;
                return containers;
            }

            /// <summary>
            /// Writes this manager's state at the given level and index first, then lets the base
            /// write at level + 1, index 0. The base assigns both out flags, so this class's own
            /// set and dirty flags can only be ORed in afterwards.
            /// </summary>
            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                propertyManager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
                isAnyPropertySet |= propertyManager.IsAnySet;
                isAnyPropertyDirty |= propertyManager.IsAnyDirty;
            }

            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                // Reads in the same order Save State wrote: own state at level, then the base at
                // level + 1, index 0. Changing either order would misalign the binary stream.
                propertyManager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
            }

            /// <summary>
            /// Clears dirty flags in the base and in this class's manager, so the Size property is
            /// covered too.
            /// </summary>
            protected override void ResetDirty()
            {
                base.ResetDirty();
                propertyManager.ResetDirty();
            }

            protected override void MakeSetDirty()
            {
                // Marks both the base properties and Size as set and dirty.
                base.MakeSetDirty();
                propertyManager.MakeSetDirty();
            }

            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                // Size is written through WriteGeneric with its runtime type TSize after the base
                // data and the manager, and Load reads them back in that sequence.
                base.Save(writer);
                propertyManager.Save(writer);
                writer.WriteGeneric("Size", sizeValue, typeof(TSize));
            }

            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);
                propertyManager.Load(reader);

                // A full load (without ApplyProperties) resets a size that was not stored to its
                // default. An ApplyProperties load keeps the current value.
                bool isDefaultStyle = ((reader.Style & PersistStyle.ApplyProperties) == 0); 

                // Stays false when the manager reports Size as not serialized or when the reader
                // finds no stored value.
                bool sizeRead = false;
                if(propertyManager.ShouldSerialize(reader, 0))
                {
                    TSize oldSize = sizeValue;
                    // The current size is passed as the fallback. sizeValue is only replaced when
                    // the reader reports a value was actually read.
                    TSize newSize = (TSize)reader.ReadGeneric("Size", typeof(TSize), oldSize, out sizeRead);
                    if(sizeRead)
                        sizeValue = newSize;
                }
                if(isDefaultStyle && !sizeRead)
                {
                    sizeValue = default(TSize);
                }
            } // Load()


            /// <summary>
            /// Setting an equal value does nothing. A different value is stored through the manager
            /// at index 0, which marks the property, and NotifyChanged is then raised once.
            /// </summary>
            public TSize Size
            {
                get { return sizeValue; }
                set
                {
                    if(!sizeValue.Equals(value))
                    {
                        sizeValue = propertyManager.Set<TSize>(value, 0);
                        NotifyChanged();
                    }
                }
            }

            /// <summary>
            /// Builds a new constant leaf on each access holding PrecisionDigits. It is the digit
            /// count argument of the Round node in the operand tree.
            /// </summary>
            private IOperand<double> PrecisionLeaf
            {
                get
                {
                    NumericLeaf leaf;
                    leaf = new NumericLeaf();
                    leaf.Value = (double)PrecisionDigits;
                    return leaf;
                }
            }

            protected sealed override TValue GetIntervalStartAscending(TValue value)
            {
                // Ascending start is the interval's lower bound. For example, origin 0, size 10,
                // value 27 gives 20.
                return FromNumeric(ComputeIntervalStart(value));
            }

            protected sealed override TValue GetIntervalStartDescending(TValue value)
            {
                // Descending order reverses the bounds, so the start is the upper bound: lower
                // bound plus size, rounded to PrecisionDigits. With origin 0, size 10, value 27
                // this gives 30.
                return FromNumeric(Math.Round(ComputeIntervalStart(value) + ToNumericSize(Size), PrecisionDigits));
            }

            protected sealed override TValue GetIntervalEndAscending(TValue value)
            {
                // Same sum as the descending start. The ascending end for value 27 with size 10 is
                // 30.
                return FromNumeric(Math.Round(ComputeIntervalStart(value) + ToNumericSize(Size), PrecisionDigits));
            }

            protected sealed override TValue GetIntervalEndDescending(TValue value)
            {
                // Descending end is the lower bound, which is 20 in the example above.
                return FromNumeric(ComputeIntervalStart(value));
            }

            /// <summary>
            /// Builds Round(Origin + Size * Floor((Field - Origin) / Size + epsilon),
            /// PrecisionDigits) as an operand tree. This is the same formula ComputeIntervalStart
            /// evaluates for a single value.
            /// </summary>
            private IOperand<double> BuildIntervalExpression()
            {
                NumericLeaf epsilon = new NumericLeaf();
                // The epsilon sign follows the same rule as in ComputeIntervalStart, so a boundary
                // value lands on the same side in both computations.
                epsilon.Value = OpenEndPoint == EndPoint.Right ? Epsilon : -Epsilon;

                return new Round(new Addition(OriginNumericOperand, 
                                        new Multiplication(SizeNumeric, 
                                            new Floor(new Addition(new Division(new Subtraction(FieldOperandNumeric, OriginNumericOperand), SizeNumeric), 
                                                                        epsilon)))),
                                  PrecisionLeaf);
            }

            /// <summary>
            /// Always reports the expression as supported. When nulls are replaced by a non-null
            /// assumed value, the field never reads as null and the interval tree is used as is.
            /// Otherwise a condition returns a null key for null fields and the interval start for
            /// all others.
            /// </summary>
            protected sealed override IGroupingExpression GetGroupExpression(IEnumerable<DataField> dataFields, SortDirection sortDirection, out bool supported)
            {
                supported = true;
                IOperand<double> op;
                if(DataField.NullUsage == NullUsage.AssumeValue && DataField.NullValue != null)
                {
                    op = BuildIntervalExpression();
                }
                else
                {
                    NumericCondition condition;
                    condition = new NumericCondition();
                    condition.TestCondition = FieldIsNull;
                    NumericLeaf nullLeaf;
                    nullLeaf = new NumericLeaf();
                    nullLeaf.Value = null;
                    condition.TrueExpression = nullLeaf;
                    condition.FalseExpression = BuildIntervalExpression();
                    op = condition;
                }

                // The chosen operand, plain or conditional, becomes the tree of the grouping
                // expression returned to the caller.
                TreeGroupingExpression treeGrouping = new TreeGroupingExpression();
                treeGrouping.Tree = op;
                return treeGrouping;
            }

            /// <summary>
            /// Returns the lower bound of the interval holding value, as a double rounded to
            /// PrecisionDigits.
            /// </summary>
            private double ComputeIntervalStart(TValue value)
            {
                double sizeDouble = ToNumericSize(Size);
                // A zero size puts every value at start 0. The end is then also 0 + 0 = 0, so all
                // values share one interval.
                if(sizeDouble == 0.0)
                {
                    return 0.0;
                }

                double originDouble = ToNumeric(Origin);
                double valueDouble = ToNumeric(value);

                double epsilon = OpenEndPoint == EndPoint.Right ? Epsilon : -Epsilon;

                // Start = origin + size * floor((value - origin) / size + epsilon), rounded to
                // PrecisionDigits. Example: origin 0, size 10, value 27 gives floor(2.7 + epsilon)
                // = 2, so start 20. The sign of epsilon decides which side of a boundary value
                // falls on: with the right end open, value 30 gives floor(3 + epsilon) = 3 and starts a new
                // interval at 30; otherwise floor(3 - epsilon) = 2 keeps it in the interval
                // starting at 20.
                return Math.Round(Math.Floor((valueDouble - originDouble) / sizeDouble + epsilon) * sizeDouble + originDouble, PrecisionDigits);
            }

            /// <summary>
            /// Both sort directions return the same Title for every value. The value itself is not
            /// used here.
            /// </summary>
            protected override string GetIntervalTitleAscending(TValue value)
            {
                return Title;
            }

            protected override string GetIntervalTitleDescending(TValue value)
            {
                return Title;
            }

            private static class StateCodes
            {
                public const int Initial = 0;
            }
        }

        public abstract partial class VariableSizeIntervalGrouping<TValue, TSize> : IntervalGrouping<TValue>, IPropertyManagerContainer
            where TValue : struct, IComparable<TValue>
        {
            private static readonly string[] propertyNames;
            private string ascendingTitle;
            private string descendingTitle;
            /// <summary>
            /// Holds the interval definitions. It is registered as a nested property container
            /// under code 2 in GetPropertyContainers.
            /// </summary>
            private MonitoredCollection<IntervalDefinition<TSize>> intervalDefinitions;
            private bool isSorted;

            /// <summary>
            /// Builds a new container list on every call, sized for one entry, holding only the
            /// interval definitions.
            /// </summary>
            private PropertyManager.ContainerCollection GetPropertyContainers()
            {
                PropertyManager.ContainerCollection containers;
                containers = new PropertyManager.ContainerCollection(1);
                containers.Add(intervalDefinitions, 2);
                return containers;
            }

            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(System.IO.BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                // Same order as the fixed-size grouping: own state first, then the base at level +
                // 1, index 0, then the containers at level + 1, index 1. The flags are passed by
                // reference so the containers can add to what the base reported.
                propertyManager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
                GetPropertyContainers().ResolveNestedProperties(ref propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations, ref isAnyPropertySet, ref isAnyPropertyDirty);
            }

            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(System.IO.BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                // Restores in exactly the order Save State wrote: own state, base, then containers
                // at index 1.
                propertyManager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
                GetPropertyContainers().RestorePropertyManagers(ref propertyManager, savedPropertyManagers, level + 1, 1, reverseOperations);
            }

            protected override void ResetDirty()
            {
                base.ResetDirty();
                // The base is cleared first, then the containers clear the interval definitions
                // together with this class's manager.
                GetPropertyContainers().ResetDirty(ref propertyManager);
            }

            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                // Marks the base first, then the interval definitions and this class's manager
                // through the containers.
                GetPropertyContainers().MakeSetDirty(ref propertyManager);
            }

            /// <summary>
            /// Subclasses define how a TSize converts to a double.
            /// </summary>
            internal abstract double ConvertSizeToDouble(TSize value);
        } // class VariableSizeIntervalGrouping
    } // class DataField
} // namespace SysaVo.WinForms.Data
