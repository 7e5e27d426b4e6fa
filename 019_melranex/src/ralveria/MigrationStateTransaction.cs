namespace ralveria
{
	/// <summary>
	/// Managed view of a native migration-state transaction; the bridge creates its proxies from a
	/// native shared pointer.
	/// </summary>
	public interface MigrationStateTransaction
	{
	}
}
