namespace EvriLix.Data.Client.Contracts
{
    /// <summary>
    /// The share screen, as a module initializer is handed it.
    /// </summary>
    public interface IShareScreen
    {
    }
}
