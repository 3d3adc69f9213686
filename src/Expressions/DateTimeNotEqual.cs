namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using SysaVo.WinForms.Data.Expressions.Internal;

    /// <summary>
    /// Represents the '!=' (not equal) operation.
    /// </summary>
    public sealed class DateTimeNotEqual : BinaryOperation<Boolean, DateTime>
    {
        #region Constructors

        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public DateTimeNotEqual()
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="field">The DateTimeDataField.</param>
        /// <param name="value">The Value.</param>
        public DateTimeNotEqual(DateTimeDataField field, DateTime value)
            : base(field, value)
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="leftHandOPerand">The left hand operand.</param>
        /// <param name="rightHandOperand">The right hand operand.</param>
        public DateTimeNotEqual(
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
                // The ID is shared with the other NotEqual operations, and the builder keeps them
                // apart by the DateTime input type.
                return OperationBase.NotEqual;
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

            // This is the exact negation of DateTimeEqual, so it is tick-precise and ignores Kind.
            // Values only one tick apart count as not equal.
            return !value.Equals(this.RightHandOperand.GetTypedValue(dataRow));
            
        }

        #endregion // End of Methods
    }
}
