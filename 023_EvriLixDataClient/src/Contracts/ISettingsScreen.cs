namespace EvriLix.Data.Client.Contracts
{
    /// <summary>
    /// The settings screen, as a module initializer is handed it.
    /// </summary>
    public interface ISettingsScreen
    {
    }
}
