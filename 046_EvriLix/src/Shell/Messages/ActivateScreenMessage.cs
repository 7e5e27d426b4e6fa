/*
 * Wraps one screen instance, set at construction and read-only after that.
 */
using Caliburn.Micro;

namespace EvriLix.Shell.Messages
{
    public class ActivateScreenMessage
    {
        public Screen ScreenToActivate { get; }

        public ActivateScreenMessage(Screen screenToActivate)
        {
            ScreenToActivate = screenToActivate;
        }
    }
}
