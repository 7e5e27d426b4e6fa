namespace EvriLix.Data.Client.Contracts
{
    /// <summary>
    /// An item that a module adds to the command bar.
    /// </summary>
    public interface ICommandBarItem
    {
    }
}
