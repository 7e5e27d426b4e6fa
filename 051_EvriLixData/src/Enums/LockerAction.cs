namespace EvriLix.Data.Enums
{
	/// <summary>
	/// Members match the first three LaunchCommand names and values, 0 to 2.
	/// </summary>
	public enum LockerAction
	{
		Start,
		OpenLocker,
		ConvertToLocker
	}
}
