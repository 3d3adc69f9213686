namespace SysaVo.WinForms.Data.Expressions
{
	/// <summary>
	/// Defines a common interface for binary operations used by the SysaVo.WinForms.Data.Expressions assembly.
	/// </summary>
	public interface IBinaryOperation : IOperand
	{
		/// <summary>
		/// Gets or sets left hand operand of the operation.
		/// </summary>
		IOperand LeftHandOperand{get;set;}
		
		/// <summary>
		/// Gets or sets right hand operand of the operation.
		/// </summary>
		IOperand RightHandOperand{get;set;}
		
		/// <summary>
		/// Gets a type of the value operands can take.
		/// </summary>
		/// <remarks>
		/// If operand can take different types of input values this property returns <u>null</u>.
		/// </remarks>
		System.Type InputType{get;}
	
		/// <summary>
		/// Gets a type of the output value of the operand.
		/// </summary>
		System.Type OutputType{get;}
	}
}
