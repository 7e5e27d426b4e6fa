/*
 * Handles removal of a share for the first listed item, choosing a path by the event's user email.
 * If it matches the current user's email ignoring case, the user's own access was removed, and
 * only OwnLockerAccessRemoved is published. Otherwise ItemShareRemoveEventReceived, an alias of
 * UserItemKeyRevokedEventReceived, is published with the email, share status and send time, and
 * the propagate service then removes notifications for the item. These steps run in sequence, so a
 * failing publish skips the removal.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;
using ItemShareRemoveEventReceived =
    EvriLix.Data.Tray.Events.NotificationCenter.UserItemKeyRevokedEventReceived;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

[AppScope(Scope.App, true, AppUsing.App)]
public class ItemShareRemoveNotificationHandler : IItemShareRemoveNotificationHandler
{
    private readonly IMediator _mediator;
    private readonly INotificationPropagateGrpcService _notificationPropagateService;
    private readonly ICurrentUser _currentUser;

    public ItemShareRemoveNotificationHandler(
        IMediator mediator,
        INotificationPropagateGrpcService notificationPropagateService,
        ICurrentUser currentUser)
    {
        _mediator = mediator;
        _notificationPropagateService = notificationPropagateService;
        _currentUser = currentUser;
    }

    public async Task ProcessEvent(Event eventData)
    {
        var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();
        if (!itemId.HasValue || itemId.Value.IsEmpty())
            return;

        if (eventData.Attributes.UserEmail.EqualsIgnoringCase(_currentUser.User.Email))
        {
            await _mediator.Publish(new OwnLockerAccessRemoved(itemId.Value));
        }
        else {
            await _mediator.Publish(new ItemShareRemoveEventReceived(
                itemId.Value,
                eventData.Attributes.UserEmail,
                eventData.Attributes.ItemStatus,
                eventData.Attributes.SentAt));
            
            // Runs only after the publish has completed. Only this branch clears the item's
            // notifications; the own-access branch leaves them.
            await _notificationPropagateService.RemoveNotifications(itemId.Value);
        }
    }
}
