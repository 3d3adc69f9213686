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

            TimeSpan t1 = dt1.TimeOfDay;
            TimeSpan t2 = dt2.TimeOfDay;

            // The time of day is bucketed into 15-minute slots, and the int cast truncates. For
            // example, 10:14 is 614 minutes, which gives slot 40, and 10:15 is 615 minutes, which
            // gives slot 41, so the two differ. The range is 0 to 95 per day.
            if ((int)(t1.TotalMinutes/15)==(int)(t2.TotalMinutes/15))
            {
                // The slot alone matches across different days, so the calendar dates must also be
                // equal for the result to be true.
                return (dt1.Date.Equals(dt2.Date));
            }
            else
            {
                return false;
            }
        }
        #endregion // End of Methods
    }
}
