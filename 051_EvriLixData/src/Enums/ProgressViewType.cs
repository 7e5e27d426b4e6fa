namespace EvriLix.Data.Enums
{
	/// <summary>
	/// ProgressBarDialog is 0 and the default view.
	/// </summary>
	public enum ProgressViewType
	{
		ProgressBarDialog,
		ProgressBar,
		// Another version's names (046's OperationProgressService): the shared dialog, and an operation's own bar.
		Secondary = ProgressBarDialog,
		Primary = ProgressBar
	}
}
