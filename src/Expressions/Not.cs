namespace SysaVo.WinForms.Data.Expressions
{
	using System;
    using SysaVo.WinForms.Data.Expressions.Internal;
	using SysaVo.WinForms.Internal;

    #region Unary Operation Not
    /// <summary>
    /// Represents the 'NOT' operation.
    /// </summary>
    public sealed class Not : UnaryOperation<Boolean, Boolean>
    {
        #region Constructors

        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public Not()
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="operand">The operand.</param>
        public Not(IOperand<Boolean> operand)
            : base(operand)
        {
        }

        #endregion // End of Constructors

        #region Properties

        /// <summary>
        /// Gets the operation ID.
        /// </summary>
        protected override String OperationID
        {
            get
            {
                // The ID is used as the builder registration key, together with Boolean as both
                // the input and the output type.
                return OperationBase.Not;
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
            // No null check is made, so a missing operand throws NullReferenceException.
            return !this.Operand.GetTypedValue(dataRow);
        }

        #endregion // End of Methods
    }
    #endregion // End of Unary Operation Not
}
