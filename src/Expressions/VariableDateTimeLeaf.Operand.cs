using System;
using System.Collections.Generic;

namespace SysaVo.WinForms.Data.Expressions
{
    /// <summary>
    /// VariableDateTimeLeaf class.
    /// </summary>
    public sealed partial class VariableDateTimeLeaf
    {
        #region [====== Direction property ======]
        /// <summary>
        /// Gets or sets the direction of the calculation.
        /// </summary>
        public OffsetDirection Direction
        {
            get {return  direction;}
            // Set returns the stored value, which is kept in the field, and records the First slot
            // as set.
            set { direction = propertyManager.Set<OffsetDirection>(value, StateCodes.First); }
        }
        #endregion

        #region [====== Offset property ======]
        /// <summary>
        /// Gets or sets the calculation offset relative to the reference date.
        /// </summary>
        public DateTimeSpan Offset
        {
            get { return offset; }
            set { offset = propertyManager.Set<DateTimeSpan>(value, StateCodes.Second); }
        }
        #endregion

        #region [====== DateType property ======]
        /// <summary>
        /// Gets or sets the type of date calculation.
        /// </summary>
        public VariableDateType DateType
        {
            get { return dateType; }
            set { dateType = propertyManager.Set<VariableDateType>(value, StateCodes.Third); }
        }
        #endregion

        #region [====== IOperand Members ======]
        /// <summary>
        /// VariableDateTimeLeaf does not contain a DataField.
        /// </summary>
        public DataField DataField
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the value of the variable date.
        /// </summary>
        public object Value
        {
            get
            {
                DateTime    refDate;

                // Only Today is matched; Now and Fixed both fall through to the current moment, so
                // Fixed uses no stored reference date.
                switch (DateType)
                {
                    case VariableDateType.Today:
                        // Midnight at the start of today, local time, so e.g. a one-day offset
                        // gives midnight tomorrow.
                        refDate = DateTime.Today;
                        break;
                    default:
                        // Includes the time of day, so the result changes every time Value is
                        // read.
                        refDate = DateTime.Now;
                        break;
                }

                // Only Future adds; Past, and any other value, subtracts.
                switch (direction)
                {
                    case OffsetDirection.Future:
                        // Relies on the + and - operators that DateTimeSpan defines with DateTime.
                        return refDate + offset;
                    default:
                        return refDate - offset;
                }
            }
        }

        /// <summary>
        /// Returns null since this object has no children.
        /// </summary>
        public IOperand[] Children
        {
            // Null rather than an empty array, so callers must check for null before walking
            // children.
            get { return null; }
        }

        IOperand    parent;
        /// <summary>
        /// Gets or sets the parent of this object in the expression tree.
        /// </summary>
        public IOperand Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        string IOperand.ID
        {
            // Shared ID for leaf nodes, not unique to this instance.
            get { return "Leaf"; }
        }

        /// <summary>
        /// Returns the Value property as an IComparable.
        /// </summary>
        /// <param name="dataRow">The dataRow parameter is ignored in this implementation since no DataField can be contained by this object.</param>
        /// <returns>The value of the date calculation as an IComparable.</returns>
        public IComparable GetValue(object dataRow)
        {
            // The boxed DateTime is returned; DateTime implements IComparable, so the cast never
            // yields null.
            return Value as IComparable;
        }

        /// <summary>
        /// Removes child nodes that match a given child.
        /// </summary>
        /// <param name="child">The child node to be removed.</param>
        /// <remarks>Since this class cannot contain any child nodes, this method does nothing.</remarks>
        public void RemoveChild(IOperand child)
        {
        }

        /// <summary>
        /// Adds child nodes that match a given child.
        /// </summary>
        /// <param name="child">The child node to be added.</param>
        /// <remarks>Since this class cannot contain any child nodes, this method does nothing.</remarks>
        public void AddChild(IOperand child)
        {
        }

        /// <summary>
        /// Replaces child nodes that match a given child with a given node.
        /// </summary>
        /// <param name="oldChild">The node to be replaced.</param>
        /// <param name="newChild">The node to replace the old child.</param>
        /// <remarks>Since this class does not have children, this method does nothing.</remarks>
        public void ReplaceChild(IOperand oldChild, IOperand newChild)
        {
        }

        /// <summary>
        /// Determines if the given DataField object is contained by this instance or any its children.
        /// </summary>
        /// <param name="field">The field to be located.</param>
        /// <returns>Always returns false since this never contains a DataField.</returns>
        public bool ContainsDataField(DataField field)
        {
            return false;
        }

        /// <summary>
        /// Gets a list of all DataField instances represented by this expression or any of its children.
        /// </summary>
        /// <returns>The new list containing all DataField objects represented by this expression and its children.</returns>
        /// <remarks>Since VariableDateTimeLeaf does not contain a DataField, this method always returns an empty list.</remarks>
        public IList<DataField>  GetDataFields()
        {
            // A new list on every call, so callers may change it without affecting this leaf.
            return new List<DataField>();
        }

        /// <summary>
        /// Call this after the expression has been loaded to update locally stored DataField objects to correspond with their
        /// intended DataField objects in the DataFieldCollection.
        /// </summary>
        void IOperand.UpdateDataFields(DataFieldCollection fields)
        {
        }

        /// <summary>
        /// Gets the value of the variable date.
        /// </summary>
        public DateTime GetTypedValue(object dataRow)
        {
            // Safe to unbox because Value always returns a DateTime; dataRow is ignored.
            return (DateTime)Value;
        }
        #endregion

        #region [====== IFormatterOperand Members ======]
        /// <summary>
        /// Accepts a Formatter object to iterate through the expression.
        /// </summary>
        /// <typeparam name="T">The return type determined by the Formatter.</typeparam>
        /// <param name="formatter">An instance of Formatter to process the expression.</param>
        /// <returns>The data type determined by the Formatter.</returns>
        public T Format<T>(IFormatter<T> formatter)
        {
            // Passes itself to the formatter, so the matching Format overload is picked by this
            // class's type.
            return formatter.Format(this);
        }
        #endregion
    }
}
