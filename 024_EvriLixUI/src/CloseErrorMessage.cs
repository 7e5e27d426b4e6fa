/*
 * MediatR notification with no fields, so handlers learn only that it was published.
 */
using MediatR;

namespace EvriLix.UI
{
    public class CloseErrorMessage : INotification
    {
    }
}
