namespace ralveria_bridge
{
	/// <summary>
	/// A locker of the account: its properties, its cloud record and the user's role in it.
	/// </summary>
	public class LockerInfo
	{
		public LockerProperties Properties { get; }
		public VaultsItem VaultsItem { get; }
		public ShareRole Role { get; }

		public LockerInfo(LockerProperties properties, VaultsItem vaultsItem, ShareRole role)
		{
			Properties = properties;
			VaultsItem = vaultsItem;
			Role = role;
		}
	}
}
