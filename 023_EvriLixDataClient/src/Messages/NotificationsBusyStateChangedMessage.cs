/*
 * Carries a read-only busy flag fixed by the constructor.
 */
namespace EvriLix.Data.Client.Messages;

public class NotificationsBusyStateChangedMessage
{
    public bool IsBusy { get; }

    public NotificationsBusyStateChangedMessage(bool isBusy)
    {
        this.IsBusy = isBusy;
    }
}
