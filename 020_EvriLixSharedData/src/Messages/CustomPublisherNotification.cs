using MediatR;
using EvriLix.Shared.Data.Enums.Mediatr;

namespace EvriLix.Shared.Data.Messages;

/// <summary>
/// The message will be splitted into two parts: internal and external.
/// Internal notification will have the same type and will be delegated to other handlers in the chain.
/// External notification on the other hand will be converted into a completely new notification of a new type and published on the main mediator.
/// By default notification will be published only to the external mediator.
/// </summary>
public class CustomPublisherNotification : INotification
{
    /// <summary>
    /// By default, notification will be published only on the external mediator.
    /// </summary>
    public required PublishStrategy PublishStrategy { get; set; }
}
