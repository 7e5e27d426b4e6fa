namespace EvriLix.Data.Enums
{
	/// <summary>
	/// Continue is 0, so the default reply lets progress go on.
	/// </summary>
	public enum ProgressUpdateResult
	{
		Continue,
		Cancel,

		// The name that 046's progress dialogs answer with; the operations read it as Cancel.
		Aborted = Cancel,
		// The name that the tray's locker conversion reads.
		Cancelled = Cancel,
		// The name that 046's OperationProgressService answers with once the update is shown.
		Updated = Continue
	}
}
