namespace ralveria_bridge
{
	/// <summary>
	/// A locker's record on the cloud.
	/// </summary>
	public class VaultsItem
	{
		public string LastUsedAt { get; }

		public VaultsItem(string lastUsedAt)
		{
			LastUsedAt = lastUsedAt;
		}
	}
}
