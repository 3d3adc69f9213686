namespace SysaVo.WinForms.Data
{
	/// <summary>
	/// An enum used for DataRelation. 
	/// </summary>
	public enum EndPoint
	{
		/// <summary>
		/// Equivalent of right hand endpoint.
		/// </summary>
		Right = 0,

		/// <summary>
		/// Equivalent of left hand endpoint.
		/// </summary>
		Left = 1,
	}
}
