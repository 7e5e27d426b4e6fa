namespace EvriLix.Data.Client.Contracts
{
    /// <summary>
    /// An item that a module adds to the left side bar.
    /// </summary>
    public interface ILeftSideBarItem
    {
    }
}
