/*
 * Sub-handler gated on the ShowNotification flag; it takes no other action.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Exceptions;

internal class NotificationHandler : ISubHandler
{
    public void Handle(Exception exception, ExceptionHandlerOptions options)
    {
        if (!options.ShowNotification)
        {
            return;
        }
    }
}
