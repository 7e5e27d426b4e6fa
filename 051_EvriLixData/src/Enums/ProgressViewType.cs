namespace EvriLix.Data.Enums
{
	/// <summary>
	/// ProgressBarDialog is 0 and the default view.
	/// </summary>
	public enum ProgressViewType
	{
		ProgressBarDialog,
		ProgressBar
	}
}
