namespace ralveria_bridge
{
	/// <summary>
	/// Where a file's content is kept: pinned files stay on the disk, online ones are left on the cloud only.
	/// </summary>
	public enum MelranexPinState
	{
		Online,
		Pinned
	}
}
