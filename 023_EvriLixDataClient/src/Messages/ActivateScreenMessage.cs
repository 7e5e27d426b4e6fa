/*
 * Message carrying the Caliburn.Micro Screen to activate, set once in the constructor.
 */
namespace EvriLix.Data.Client.Messages
{
    using Caliburn.Micro;

    public class ActivateScreenMessage
    {
        public Screen ScreenToActivate { get; }

        public ActivateScreenMessage(Screen screenToActivate)
        {
            this.ScreenToActivate = screenToActivate;
        }
    }
}
