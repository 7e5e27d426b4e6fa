/*
 * Carries a public field flag for a system-tray origin; the parameterless constructor chains with
 * false.
 */
namespace EvriLix.Data.Client.Messages
{
    public class WindowCloseRequestedMessage
    {
        public bool IsCalledFromSysTray;

        public WindowCloseRequestedMessage() : this(false)
        {
        }

        public WindowCloseRequestedMessage(bool isCalledFromSysTray)
        {
            this.IsCalledFromSysTray = isCalledFromSysTray;
        }
    }
}
