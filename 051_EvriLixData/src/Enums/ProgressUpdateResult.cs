namespace EvriLix.Data.Enums
{
	/// <summary>
	/// Continue is 0, so the default reply lets progress go on.
	/// </summary>
	public enum ProgressUpdateResult
	{
		Continue,
		Cancel
	}
}
