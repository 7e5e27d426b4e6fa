namespace EvriLix.Data.Enums
{
	/// <summary>
	/// Unexpected is 0, so a default result is never Valid.
	/// </summary>
	public enum PathValidationResult
	{
		Unexpected,
		Valid,
		SystemFolder,
		InvalidPath,
		// The locker's folder can't be reached (046's LockerInitializer shows the locker-unavailable dialog).
		Unavailable
	}
}
