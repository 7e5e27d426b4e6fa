namespace ralveria_bridge
{
	/// <summary>
	/// What the core is doing with a file: LOCK and UPDATE send it up, the unlock-style actions bring it down.
	/// </summary>
	public enum ActionType
	{
		LOCK,
		UPDATE,
		UNLOCK,
		CREATE_LOCK,
		FETCH_UNLOCK
	}
}
