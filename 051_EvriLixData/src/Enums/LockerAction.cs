namespace EvriLix.Data.Enums
{
	/// <summary>
	/// Members match the first three LaunchCommand names and values, 0 to 2.
	/// </summary>
	public enum LockerAction
	{
		Start,
		OpenLocker,
		ConvertToLocker,
		/// <summary>
		/// The names the shell and the explorer read: a plain start opens the default locker, the others open the locker at the action's path.
		/// </summary>
		Default = Start,
		OpenExisting = OpenLocker,
		Open = OpenLocker,
		InitializeAndOpenUnavailableLocker = OpenLocker
	}
}
