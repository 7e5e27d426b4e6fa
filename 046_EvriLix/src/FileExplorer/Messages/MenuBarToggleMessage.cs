/*
 * Message carrying one flag, Active, set through the constructor.
 */
namespace EvriLix.FileExplorer.Messages
{
    public class MenuBarToggleMessage
    {
        public bool Active { get; set; }

        public MenuBarToggleMessage(bool active)
        {
            Active = active;
        }
    }
}
