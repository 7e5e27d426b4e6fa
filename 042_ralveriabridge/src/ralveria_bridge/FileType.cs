namespace ralveria_bridge
{
	/// <summary>
	/// The kind of an entry of a locker's listing.
	/// </summary>
	public enum FileType
	{
		Unknown,
		RegularFile,
		Folder,
		EncryptedFile
	}
}
