namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using SysaVo.WinForms.Data.Expressions.Internal;

    /// <summary>
    /// Represents the '==' (equality) operation.
    /// </summary>
    public sealed class DateTimeEqual : BinaryOperation<Boolean, DateTime>
    {
        #region Constructors

        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public DateTimeEqual()
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="field">The DateTimeDataField.</param>
        /// <param name="value">The Value.</param>
        public DateTimeEqual(DateTimeDataField field, DateTime value)
            : base(field, value)
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="leftHandOPerand">The left hand operand.</param>
        /// <param name="rightHandOperand">The right hand operand.</param>
        public DateTimeEqual(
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
                // The ID is shared with the other Equal operations, and the builder keeps them
                // apart by the DateTime input type.
                return OperationBase.Equal;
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

            // DateTime.Equals compares ticks only and ignores Kind. A UTC time and a local time
            // with the same ticks compare as equal, and values that differ by a single tick do
            // not.
            return value.Equals(this.RightHandOperand.GetTypedValue(dataRow));
        }
        #endregion // End of Methods
    }
}
