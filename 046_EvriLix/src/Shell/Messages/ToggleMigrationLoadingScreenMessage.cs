/*
 * Message carrying one Active flag, set by the constructor and still writable afterward.
 */
namespace EvriLix.Shell.Messages
{
    public class ToggleMigrationLoadingScreenMessage
    {
        public bool Active { get; set; }

        public ToggleMigrationLoadingScreenMessage(bool active)
        {
            Active = active;
        }
    }
}
