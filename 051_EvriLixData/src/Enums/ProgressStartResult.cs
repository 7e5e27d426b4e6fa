namespace EvriLix.Data.Enums
{
	/// <summary>
	/// Success is 0, so a default-initialized result reads as Success.
	/// </summary>
	public enum ProgressStartResult
	{
		Success,
		Busy,
		Failed,
		Failure = Failed,
		// The name that 046's OperationProgressService answers a repeated start with.
		Duplicate = Busy
	}
}
