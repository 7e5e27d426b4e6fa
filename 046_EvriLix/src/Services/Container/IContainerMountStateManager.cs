namespace EvriLix.Services.Container
{
    /// <summary>
    /// Keeps a vault mounted as vaults come and go; the app resolves it early so that it follows the
    /// locker manager's events from the start.
    /// </summary>
    public interface IContainerMountStateManager
    {
    }
}
