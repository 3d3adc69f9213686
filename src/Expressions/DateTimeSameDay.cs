namespace SysaVo.WinForms.Data.Expressions
{
	using System;
    using SysaVo.WinForms.Data.Expressions.Internal;
	using SysaVo.WinForms.Internal;

    /// <summary>
    /// Represents the 'SAME DAY' operation.
    /// </summary>
    public sealed class DateTimeSameDay : BinaryOperation<Boolean, DateTime>
    {
        #region Constructors

        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public DateTimeSameDay()
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="field">The DateTimeDataField.</param>
        /// <param name="value">The Value.</param>
        public DateTimeSameDay(DateTimeDataField field, DateTime value)
            : base(field, value)
		{
		}

		/// <summary>
		/// Parameterized constructor that will initialize this class.
		/// </summary>
		/// <param name="leftHandOperand">The left hand operand.</param>
		/// <param name="rightHandOperand">The right hand operand.</param>
        public DateTimeSameDay(
			IOperand<DateTime> leftHandOperand, IOperand<DateTime> rightHandOperand)
			: base(leftHandOperand, rightHandOperand)
		{
		}

		#endregion // Constructors

		#region Properties

        /// <summary>
        /// Gets the operation ID.
        /// </summary>
        protected override String OperationID
		{
			get
			{
				// The ID is registered under the DateTime input type.
				return OperationBase.SameDay;
			}
		}

		#endregion

		#region Methods

        /// <summary>
        /// Method to get the value.
        /// </summary>
        /// <param name="dataRow">The data row.</param>
        /// <returns>The typed value.</returns>
        public override Boolean GetTypedValue(object dataRow)
		{
            /*
             *  2006-02-28 12:00 AM and 2006-02-28 01:59 AM are the same day even tho they're
             *  not equal, which is acceptable
             */
			DateTime dt1 = this.LeftHandOperand.GetTypedValue(dataRow);
            // Date drops the time part and keeps Kind. The comparison below then checks ticks
            // only, so any two times on the same calendar date match.
            dt1 = dt1.Date;
			DateTime dt2 = this.RightHandOperand.GetTypedValue(dataRow);

			// Both sides are truncated to midnight. For example, 23:59 on one day and 00:00 on the
			// next day do not match.
			return dt1.Equals(dt2.Date);
		}
		#endregion // Methods
	}
}
