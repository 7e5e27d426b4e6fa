/*
 * Notification carrying the updated subscription, which is required and set only at creation.
 */
using MediatR;
using EvriLix.Shared.Data.Models.Users;

namespace EvriLix.Shared.Data.Messages;

public class UserSubscriptionUpdatedMessage : INotification
{
    public required UserSubscription Subscription { get; init; }
}
