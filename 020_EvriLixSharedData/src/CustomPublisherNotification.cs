/*
 * Base notification whose required, settable PublishStrategy every subclass initializer must also
 * set.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class CustomPublisherNotification : INotification
{
    public required PublishStrategy PublishStrategy { get; set; }
}
