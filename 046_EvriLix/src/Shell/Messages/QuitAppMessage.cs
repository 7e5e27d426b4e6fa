/*
 * Two message types, each with one public bool field that defaults to false. The web-continuation
 * screen publishes both with their defaults.
 */
namespace EvriLix.Shell.Messages
{
    public class LogoutRequestedMessage
    {
        public bool IsCalledFromTray;

        public LogoutRequestedMessage(bool isCalledFromTray = false)
        {
            IsCalledFromTray = isCalledFromTray;
        }
    }

    public class WindowCloseRequestedMessage
    {
        public bool IsCalledFromSysTray;

        public WindowCloseRequestedMessage(bool isCalledFromSysTray = false)
        {
            IsCalledFromSysTray = isCalledFromSysTray;
        }
    }
}
