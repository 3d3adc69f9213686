namespace SysaVo.WinForms.Data.Expressions
{
    using System;
    using SysaVo.WinForms.Data.Expressions.Internal;
    using SysaVo.WinForms.Internal;

    /// <summary>
    /// Represents the 'IS NULL' operation.
    /// </summary>
    public sealed class BooleanIsNull : UnaryOperation<Boolean, Boolean>
    {
        #region Constructors
        /// <summary>
        /// Constructor that will be called by the builders.
        /// </summary>
        public BooleanIsNull() 
        {
        }
        
        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="field">The BooleanDataField.</param>
        public BooleanIsNull(BooleanDataField field) : base(field)
        {
        }

        /// <summary>
        /// Parameterized constructor that will initialize this class.
        /// </summary>
        /// <param name="operand">The operand.</param>
        public BooleanIsNull(IOperand<Boolean> operand) : base(operand)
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
                // class handles IS NULL only for Boolean operands.
                return OperationBase.IsNull;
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
            // This uses the untyped GetValue because a Boolean cannot be null, while the untyped
            // value can. The result is true only when the operand yields a null reference.
            return this.Operand.GetValue(dataRow) == null;
        }
        #endregion
    }
}
