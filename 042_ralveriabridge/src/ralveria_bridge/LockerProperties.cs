namespace ralveria_bridge
{
	/// <summary>
	/// A locker's identity, format and keys.
	/// </summary>
	public class LockerProperties
	{
		public string ItemId { get; }
		public string Name { get; }
		public bool RemoteLocker { get; }
		public int CryptoVersion { get; }
		public byte[] ContainerEncryptionSecretKey { get; }
		public byte[] ContainerSingingSecretKey { get; }
		public byte[] VolumeKey { get; }

		public LockerProperties(string itemId, string name, bool remoteLocker, int cryptoVersion,
			byte[] containerEncryptionSecretKey, byte[] containerSingingSecretKey, byte[] volumeKey)
		{
			ItemId = itemId;
			Name = name;
			RemoteLocker = remoteLocker;
			CryptoVersion = cryptoVersion;
			ContainerEncryptionSecretKey = containerEncryptionSecretKey;
			ContainerSingingSecretKey = containerSingingSecretKey;
			VolumeKey = volumeKey;
		}
	}
}
