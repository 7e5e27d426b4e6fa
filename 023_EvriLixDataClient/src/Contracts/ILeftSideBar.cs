/*
 * Add and remove operations for items on a left sidebar.
 */
namespace EvriLix.Data.Client.Contracts
{
    public interface ILeftSideBar
    {
        void AddItem(ILeftSideBarItem leftSideBarItem);

        void RemoveItem(ILeftSideBarItem leftSideBarItem);
    }
}
