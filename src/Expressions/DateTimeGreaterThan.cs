namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using SysaVo.WinForms.Data.Expressions.Internal;

    /// <summary>
    /// Represents the '&gt' (greater than) operation.
    /// </summary>
    public sealed class DateTimeGreaterThan : BinaryOperation<Boolean, DateTime>
    {
        #region Constructors

        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public DateTimeGreaterThan()
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="field">The DateTimeDataField.</param>
        /// <param name="value">The Value.</param>
        public DateTimeGreaterThan(DateTimeDataField field, DateTime value)
            : base(field, value)
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="leftHandOPerand">The left hand operand.</param>
        /// <param name="rightHandOperand">The right hand operand.</param>
        public DateTimeGreaterThan(
            IOperand<DateTime> leftHandOPerand, IOperand<DateTime> rightHandOperand)
            : base(leftHandOPerand, rightHandOperand)
        {
        }

        #endregion // End of Constructor

        #region Properties
        /// <summary>
        /// Gets the operation ID.
        /// </summary>
        protected override String OperationID
        {
            get
            {
                // The ID is shared with the other GreaterThan operations, and the builder keeps
                // them apart by the DateTime input type.
                return OperationBase.GreaterThan;
            }
        }

        #endregion // End of Properties

        #region Methods
       
        /// <summary>
        /// Method to get the value.
        /// </summary>
        /// <param name="dataRow">The data row.</param>
        /// <returns>The typed value.</returns>
        public override Boolean GetTypedValue(object dataRow)
        {
            DateTime value = this.LeftHandOperand.GetTypedValue(dataRow);

            // CompareTo works on ticks and ignores Kind. The result is true only when the left
            // value is strictly later, so equal values give false.
            return value.CompareTo(this.RightHandOperand.GetTypedValue(dataRow)) > 0;
        }

        #endregion // End of Methods
    }

}
