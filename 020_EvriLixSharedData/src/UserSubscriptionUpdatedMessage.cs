/*
 * MediatR notification carrying a required UserSubscription that initializers must set.
 */
using MediatR;

namespace EvriLix.Shared.Data;

public class UserSubscriptionUpdatedMessage : INotification
{
    public required UserSubscription Subscription { get; init; }
}
