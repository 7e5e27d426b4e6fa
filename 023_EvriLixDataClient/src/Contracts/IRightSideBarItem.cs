namespace EvriLix.Data.Client.Contracts
{
    /// <summary>
    /// An item that a module adds to the right side bar.
    /// </summary>
    public interface IRightSideBarItem
    {
    }
}
