namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using SysaVo.WinForms.Data.Expressions.Internal;
    using SysaVo.WinForms.Internal;

    /// <summary>
    /// Represents the 'IS NOT NULL' operation.
    /// </summary>
    public sealed class BooleanIsNotNull : UnaryOperation<Boolean, Boolean>
    {
        #region Constructors
        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public BooleanIsNotNull()
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="field">The BooleanDataField.</param>
        public BooleanIsNotNull(BooleanDataField field)
            : base(field)
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="operand">The operand.</param>
        public BooleanIsNotNull(IOperand<Boolean> operand)
            : base(operand)
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the operation ID.
        /// </summary>
        protected override String OperationID
        {
            get
            {
                // The ID is registered with Boolean as both the input and the output type, so this
                // class handles IS NOT NULL only for Boolean operands.
                return OperationBase.IsNotNull;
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
            // This is the exact negation of BooleanIsNull. The value is read through the untyped
            // GetValue, so an absent value counts as null.
            return !(this.Operand.GetValue(dataRow) == null);
        }
        #endregion
    }
}
