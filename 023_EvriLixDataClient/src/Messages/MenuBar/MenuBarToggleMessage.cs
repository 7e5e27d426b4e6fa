/*
 * Carries one Active flag, set in the constructor and settable later.
 */
namespace EvriLix.Data.Client.Messages.MenuBar
{
    public class MenuBarToggleMessage
    {
        public bool Active { get; set; }

        public MenuBarToggleMessage(bool active)
        {
            this.Active = active;
        }
    }
}
