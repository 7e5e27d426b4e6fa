namespace ralveria_bridge
{
	/// <summary>
	/// A created (or migrated) locker, or the error that stopped it.
	/// </summary>
	public class LockerCreateRes
	{
		public LockerInfo Locker { get; }
		public ErrorInfo Error { get; }

		public LockerCreateRes(LockerInfo locker, ErrorInfo error)
		{
			Locker = locker;
			Error = error;
		}
	}
}
