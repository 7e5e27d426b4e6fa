namespace ralveria_bridge
{
	/// <summary>
	/// Which of the cloud's environments a session talks to.
	/// </summary>
	public enum BackendEnvironmentType
	{
		Production
	}
}
