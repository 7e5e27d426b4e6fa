/*
 * Carries the new Windows Hello enabled state to subscribers after the settings screen refreshes
 * it.
 */
namespace EvriLix.Settings.Messages
{
    public class LoginOptionsChangedMessage
    {
        public bool WindowsHelloEnabled { get; }

        public LoginOptionsChangedMessage(bool windowsHelloEnabled)
        {
            WindowsHelloEnabled = windowsHelloEnabled;
        }
    }
}
