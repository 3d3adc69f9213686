namespace SysaVo.WinForms.Data.Internal
{
	/// <summary>
	/// Represents the method that will handle the event raised when a filtering condition condition is raised.
	/// </summary>
	/// <param name="sender">
	/// The source of the event.
	/// </param>
	/// <param name="args">
	/// A <see cref="ConditionChangedEventArgs"/> object that contains the previous and new condition value.
	/// </param>
	public delegate void ConditionChangedEventHandler(object sender, ConditionChangedEventArgs args);
}
