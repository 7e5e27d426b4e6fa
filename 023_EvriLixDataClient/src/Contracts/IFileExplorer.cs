namespace EvriLix.Data.Client.Contracts
{
    /// <summary>
    /// The file explorer, as a module initializer is handed it.
    /// </summary>
    public interface IFileExplorer
    {
    }
}
