namespace EvriLix.Services.UpdaterService
{
    /// <summary>
    /// What the app does on its first start after an update (the start resolves it early).
    /// </summary>
    public interface IAfterUpdateService
    {
    }
}
