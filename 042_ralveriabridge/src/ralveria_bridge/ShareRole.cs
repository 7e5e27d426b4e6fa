namespace ralveria_bridge
{
	/// <summary>
	/// The role an item's ACL entry grants.
	/// </summary>
	public enum ShareRole
	{
		Reader,
		ReSharer,
		Creator
	}
}
