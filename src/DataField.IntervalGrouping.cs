/*
 * IntervalGrouping<T> groups a data field's values into intervals and builds filter expressions
 * that test whether a value falls between a group's start and end. Derived classes supply the
 * interval arithmetic: per-direction start, end and title, the min and max values, and conversions
 * between T and double for values and operands. A PropertyManager records which persisted settings
 * (origin, origin mode, open end point, precision digits, epsilon) are set or dirty. Save, Load
 * and the nested-state methods all route through it, and each must stay in step with its
 * counterpart's read or write order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

using SysaVo.WinForms;
using SysaVo.WinForms.Data.Internal;
using SysaVo.WinForms.Data.Expressions;
using SysaVo.WinForms.Data.Expressions.Internal;
using SysaVo.WinForms.Internal;

namespace SysaVo.WinForms.Data
{
    /// <summary>
    /// Base class for any fields listed in the <see cref="Groups"/> group collection.
    /// A field supplies information on how to find a certain data on the <see cref="DataGroup"/>
    /// to which it belongs as well as on how to group and sort this data.
    /// </summary>
    public abstract partial class DataField : IPersistable, IStringIndexed, IComparer, IStringAmbient, IDataFieldEx, IPropertyManagerContainer
    {
        public abstract partial class IntervalGrouping<T> : EqualValueGrouping<T?>, IPropertyManagerContainer, IComparer
            where T : struct, IComparable<T>
        {
            private static readonly string[] PropertyNames;
            private EndPoint openEndPoint;
            private IntervalOriginMode originMode;
            private T origin;
            private bool dataOriginIsKnown;
            private SortDirection sortDirection;
            private int digitPrecision;
            private double epsilon;

            public IntervalGrouping()
            {
                // These defaults match the values Load applies when a property is missing from the
                // stream and missing values are being reset.
                Epsilon = 1e-10;
                PrecisionDigits = 10;
            }
            protected bool DataOriginIsKnown
            {
                // In Fixed origin mode the origin is always reported as known, whatever the stored
                // flag says; in any other mode the flag set by derived code decides.
                get
                {
                    if (originMode == IntervalOriginMode.Fixed)
                        return true;
                    return dataOriginIsKnown;
                }
                set { dataOriginIsKnown = value; }
            }
            protected abstract T MinValue { get; }
            protected abstract T MaxValue { get; }
            protected abstract string GetIntervalTitleAscending(T value);
            protected abstract string GetIntervalTitleDescending(T value);
            protected abstract T GetIntervalStartAscending(T value);
            protected abstract T GetIntervalStartDescending(T value);
            protected abstract T GetIntervalEndAscending(T value);
            protected abstract T GetIntervalEndDescending(T value);
            protected abstract double ToNumeric(T value);
            protected abstract T FromNumeric(double value);
            protected IOperand<double> OriginNumericOperand
            {
                get
                {
                    // When the origin is unknown, the field's own value is used as the origin
                    // operand, read through a DataFieldOperand<T> and converted to double.
                    return DataOriginIsKnown
                        ? OriginNumericOperandProtected
                        : TOperandToNumeric(new DataFieldOperand<T>(DataField));
                }
            }
            protected abstract IOperand<double> OriginNumericOperandProtected { get; }
            protected IOperand<double> FieldOperandNumeric
            {
                get
                {
                    // Casting to IOperand<T> assumes the leaf operand the field creates is typed
                    // for T.
                    IOperand<double> operand = TOperandToNumeric((IOperand<T>)DataField.CreateLeafOperand());
                    // When nulls are replaced by a substitute value, the result is a condition
                    // operand that yields the numeric NullValue for null rows and the field's
                    // numeric value otherwise.
                    if (DataField.NullUsage == NullUsage.AssumeValue && DataField.NullValue != null)
                    {
                        NumericCondition nc = new NumericCondition();
                        nc.TestCondition = FieldIsNull;
                        nc.TrueExpression = TOperandToNumeric((IOperand<T>)DataField.CreateLeafOperand(DataField.NullValue));
                        nc.FalseExpression = operand;

                        return nc;
                    }
                    return operand;
                }
            }
            protected IOperand<bool> FieldIsNull
            {
                get
                {
                    // Each access builds a new "isNull" operation for type T, whose only child is
                    // a fresh leaf operand for the field.
                    IOperand<bool> op = (IOperand<bool>)OperationBuilder.BuildOperation("isNull", typeof(T));
                    op.AddChild((IOperand<T>)DataField.CreateLeafOperand());
                    return op;
                }
            }

            protected SortDirection SortDirection { get { return sortDirection; } set { sortDirection = value; } }

            protected abstract IOperand<double> TOperandToNumeric(IOperand<T> operand);

            protected override ICollection<string> GetMacros()
            {
                ICollection<string> list = base.GetMacros();
                // Interval groups expose their bounds through the From and To macros, and drop the
                // Key macro supplied by the base.
                list.Remove("Key");
                list.Add("From");
                list.Add("To");
                return list;
            }

            protected override IComparer GetComparer()
            {
                // The grouping itself serves as the comparer, so group ordering follows this
                // class's Compare.
                return this;
            }

            /// <summary>
            /// This function implements the actual creation of a filter for this grouping.
            /// </summary>
            /// <param name="left">The left operand of the expression.</param>
            /// <param name="right">The key of the group to test for.</param>
            /// <returns>An expression to evaluate if this group matches the data on the left.</returns>
            protected override IOperand<bool> CreateFilterConditionInternal(ILeafOperand left, ILeafOperand right)
            {
                // The group key in right.Value is cast to T, and both bounds are computed for the
                // current SortDirection, so from and to swap roles between directions.
                ILeafOperand from = DataField.CreateLeafOperand(GetIntervalStart((T)right.Value, SortDirection));
                ILeafOperand to = DataField.CreateLeafOperand(GetIntervalEnd((T)right.Value, SortDirection));
                switch (this.SortDirection)
                {
                    case SortDirection.Ascending:
                        {
                            // Ascending with the right end open, from 10 and to 20 give 10 <=
                            // value < 20, so 10 matches and 20 does not; the default case gives 10
                            // < value <= 20.
                            switch (OpenEndPoint)
                            {
                                case EndPoint.Right:
                                    return new And(
                                        CreateConditionOperand("greaterThanEqual", left, from),
                                        CreateConditionOperand("lessThan", left, to));
                                default:
                                    return new And(
                                        CreateConditionOperand("greaterThan", left, from),
                                        CreateConditionOperand("lessThanEqual", left, to));
                            }
                        }
                    default:
                        {
                            // Descending, from is the larger bound. With from 20 and to 10 and the
                            // right end open, the test is 10 <= value < 20, the same numeric
                            // interval as ascending, so the open end point keeps one meaning in
                            // both directions.
                            switch (OpenEndPoint)
                            {
                                case EndPoint.Right:
                                    return new And(
                                        CreateConditionOperand("lessThan", left, from),
                                        CreateConditionOperand("greaterThanEqual", left, to));
                                default:
                                    return new And(
                                        CreateConditionOperand("lessThanEqual", left, from),
                                        CreateConditionOperand("greaterThan", left, to));
                            }
                        }
                }
            }

            private PropertyManager.ContainerCollection GetContainerCollection()
            {
                return null;
            }

            [CLSCompliant(false)]
            protected override void ResolveNestedProperties(BinaryWriter savedPropertyManagers, int level, int index, bool reverseOperations, out bool isAnyPropertySet, out bool isAnyPropertyDirty)
            {
                // This class's manager state is written at the current level and index, and the
                // base then continues at level + 1 with index 0, so each layer of the hierarchy
                // gets its own level.
                propertyManager.SaveState(savedPropertyManagers, level, index);
                base.ResolveNestedProperties(savedPropertyManagers, level + 1, 0, reverseOperations, out isAnyPropertySet, out isAnyPropertyDirty);
                // The flags the base returns are OR'ed with this manager's flags, so either level
                // can report set or dirty.
                isAnyPropertySet |= propertyManager.IsAnySet;
                isAnyPropertyDirty |= propertyManager.IsAnyDirty;
            }
            [CLSCompliant(false)]
            protected override void RestorePropertyManagers(BinaryReader savedPropertyManagers, int level, int index, bool reverseOperations)
            {
                // Restoring must read in the same order ResolveNestedProperties wrote: this level
                // first, then the base at level + 1.
                propertyManager.RestoreFromState(savedPropertyManagers, level, index);
                base.RestorePropertyManagers(savedPropertyManagers, level + 1, 0, reverseOperations);
            }
            protected override void ResetDirty()
            {
                base.ResetDirty();
                propertyManager.ResetDirty();
            }
            protected override void MakeSetDirty()
            {
                base.MakeSetDirty();
                propertyManager.MakeSetDirty();
            }

            [CLSCompliant(false)]
            protected override void Save(IPersistWriter writer)
            {
                // Load reads in this exact order: base, then manager, then the individual values.
                base.Save(writer);
                propertyManager.Save(writer);
                // Origin, PrecisionDigits and Epsilon are always written, while OriginMode and
                // OpenEndPoint are written only when the manager approves indices 1 and 2.
                writer.WriteGeneric("Origin", origin, typeof(T));
                if (propertyManager.ShouldSerialize(writer, 1))
                    writer.WriteEnum("OriginMode", (ulong)originMode, typeof(IntervalOriginMode));
                if (propertyManager.ShouldSerialize(writer, 2))
                    writer.WriteEnum("OpenEndPoint", (ulong)openEndPoint, typeof(EndPoint));
                writer.Write("PrecisionDigits", this.PrecisionDigits);
                writer.Write("Epsilon", this.Epsilon);
            }
            [CLSCompliant(false)]
            protected override void Load(IPersistReader reader)
            {
                base.Load(reader);
                propertyManager.Load(reader);
                // When bit 0x01 of the reader style is clear, properties absent from the stream
                // are reset to their defaults; when it is set, they keep their current values.
                bool resetMissing = ((int)reader.Style & 0x01) == 0, found = false;
                if (propertyManager.ShouldSerialize(reader, 0))
                {
                    // The current origin is passed as the fallback value for ReadGeneric.
                    T d = origin;
                    d = (T)reader.ReadGeneric("Origin", typeof(T), d, out found);
                    if (found)
                        origin = d;
                }
                // A missing origin becomes default(T), assigned directly rather than through the
                // manager.
                if (resetMissing && !found)
                    origin = default(T);
                // found is cleared before each property so an earlier hit cannot suppress the next
                // property's reset.
                found = false;
                if (propertyManager.ShouldSerialize(reader, 1))
                {
                    IntervalOriginMode mode = (IntervalOriginMode)reader.ReadEnum("OriginMode", typeof(IntervalOriginMode), out found);
                    if (found)
                        originMode = propertyManager.Set<IntervalOriginMode>(mode, 1);
                }
                if (resetMissing && !found)
                    ResetOriginMode();
                found = false;
                if (propertyManager.ShouldSerialize(reader, 2))
                {
                    EndPoint ep = (EndPoint)reader.ReadEnum("OpenEndPoint", typeof(EndPoint), out found);
                    if (found)
                        openEndPoint = propertyManager.Set<EndPoint>(ep, 2);
                }
                if (resetMissing && !found)
                    ResetOpenEndPoint();
                found = false;
                if (propertyManager.ShouldSerialize(reader, 3))
                {
                    int digits = 0;
                    // PrecisionDigits and Epsilon are assigned through their properties rather
                    // than their backing fields.
                    found = reader.Read("PrecisionDigits", ref digits);
                    if (found)
                        PrecisionDigits = digits;
                }
                if (resetMissing && !found)
                    PrecisionDigits = 10;
                found = false;
                if (propertyManager.ShouldSerialize(reader, 4))
                {
                    double eps = 0d;
                    found = reader.Read("Epsilon", ref eps);
                    if (found)
                        Epsilon = eps;
                }
                if (resetMissing && !found)
                    Epsilon = 1e-10;
            }
            #region Properties
            private bool ShouldSerializeOriginMode()
            {
                return propertyManager.IsSet(1);
            }
            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetOriginMode()
            {
                // This clears the set mark for index 1 and restores Fixed mode, which makes
                // DataOriginIsKnown report true again.
                originMode = propertyManager.Reset<IntervalOriginMode>(1, IntervalOriginMode.Fixed);
            }
            /// <summary>
            /// The indices used in this file are 0 Origin, 1 OriginMode, 2 OpenEndPoint, 3
            /// PrecisionDigits and 4 Epsilon, and Save, Load and the Reset methods must keep this
            /// mapping.
            /// </summary>
            PropertyManager propertyManager = new PropertyManager(PropertyNames, new int[] { 0, 3, 4 });

            private bool ShouldSerializeOpenEndPoint()
            {
                return propertyManager.IsSet(2);
            }
            [EditorBrowsable(EditorBrowsableState.Never)]
            public void ResetOpenEndPoint()
            {
                // The default open end is Right, so intervals include their lower bound and
                // exclude their upper bound in both sort directions.
                openEndPoint = propertyManager.Reset<EndPoint>(2, EndPoint.Right);
            }
            /// <summary>
            /// Assigning an equal value changes nothing and sends no notification; a different
            /// value marks index 0 as set and then calls NotifyChanged.
            /// </summary>
            public T Origin { get { return origin; } set { if (!origin.Equals(value)) { origin = propertyManager.Set<T>(value, 0); NotifyChanged(); } } }
            #endregion Properties
        }
    }
}
