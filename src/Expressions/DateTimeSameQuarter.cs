namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using SysaVo.WinForms.Data.Expressions.Internal;

    /// <summary>
    /// Represents the 'SAME QUARTER' operation.
    /// </summary>
    public sealed class DateTimeSameQuarter : BinaryOperation<Boolean, DateTime>
    {
        #region Constructors

        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public DateTimeSameQuarter()
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="field">The DateTimeDataField.</param>
        /// <param name="value">The Value.</param>
        public DateTimeSameQuarter(DateTimeDataField field, DateTime value)
            : base(field, value)
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="leftHandOPerand">The left hand operand.</param>
        /// <param name="rightHandOperand">The right hand operand.</param>
        public DateTimeSameQuarter(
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
                // The ID is registered under the DateTime input type.
                return OperationBase.SameQuarter;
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
            DateTime dt1 = this.LeftHandOperand.GetTypedValue(dataRow);
            DateTime dt2 = this.RightHandOperand.GetTypedValue(dataRow);

            // Calendar quarters of the same year, as in SQL: January to March is quarter 0.
            return dt1.Year == dt2.Year && (dt1.Month - 1) / 3 == (dt2.Month - 1) / 3;
        }
        #endregion // End of Methods
    }
}
