/*
 * Message carrying one settable flag saying whether the notifications UI is active.
 */
namespace EvriLix.Shell.Messages
{
    public class NotificationsUIActiveMessage
    {
        public bool UIActive { get; set; }

        public NotificationsUIActiveMessage(bool uiActive)
        {
            UIActive = uiActive;
        }
    }
}
