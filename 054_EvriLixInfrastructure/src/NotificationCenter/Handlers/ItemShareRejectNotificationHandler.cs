/*
 * Handles a share rejection by the recipient. It builds a ShareNotificationData marked
 * RejectedByAnotherUser for a locker share, and publishes it as ShareNotificationReceived
 * alongside an ItemShareRejectEventReceived for the same item. Events without a usable first item
 * id publish nothing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;
using ItemShareRejectEventReceived =
    EvriLix.Data.Tray.Events.NotificationCenter.ItemShareRejectEventReceived;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

[AppScope(Scope.App, true, AppUsing.App)]
public class ItemShareRejectNotificationHandler : IItemShareRejectNotificationHandler
{
    private readonly IMediator _mediator;

    public ItemShareRejectNotificationHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task ProcessEvent(Event eventData)
    {
        // User has rejected a shared Locker.
        var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();
        if (!itemId.HasValue || itemId.Value.IsEmpty())
            return Task.CompletedTask;

        // The event's only email is the rejecting user's, which goes into ShareReceiver.
        // SharerEmail is set to an empty string rather than left null.
        var data = new ShareNotificationData
        {
            ItemId = itemId.Value,
            Type = NotificationType.RejectedByAnotherUser,
            ShareType = ShareType.Locker,
            UpdatedAt = eventData.Attributes.SentAt,
            ShareReceiver = eventData.Attributes.UserEmail,
            SharerEmail = string.Empty
        };

        // Both Publish calls are started before waiting, so neither waits for the other. The
        // combined task faults if either one faults.
        return Task.WhenAll(new[] {
            _mediator.Publish(new ShareNotificationReceived(data)),
            _mediator.Publish(new ItemShareRejectEventReceived(itemId.Value))
        });
    }
}
