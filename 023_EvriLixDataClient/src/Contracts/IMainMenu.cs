/*
 * Contract for adding items to and removing items from the main menu.
 */
using EvriLix.Data.Client.Contracts.MenuItems;

namespace EvriLix.Data.Client.Contracts
{
    public interface IMainMenu
    {
        void AddItem(IMenuItem item);
        void RemoveItem(IMenuItem item);
    }
}
