/*
 * Add and remove operations for items on a command bar.
 */
namespace EvriLix.Data.Client.Contracts
{
    public interface ICommandBar
    {
        void AddItem(ICommandBarItem item);

        void RemoveItem(ICommandBarItem item);
    }
}
