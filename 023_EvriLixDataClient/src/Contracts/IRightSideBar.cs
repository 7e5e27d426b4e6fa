/*
 * Add and remove operations for items on a right sidebar.
 */
namespace EvriLix.Data.Client.Contracts
{
    public interface IRightSideBar
    {
        void AddItem(IRightSideBarItem rightSideBarItem);

        void RemoveItem(IRightSideBarItem rightSideBarItem);
    }
}
