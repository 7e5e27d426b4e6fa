/*
 * Turns a share-accept event into two mediator notifications. One carries ShareNotificationData
 * for a team share invite, and the other names the accepted item.
 */
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers
{
    [AppScope(Scope.Single, true, AppUsing.Yes)]
    public class ItemShareAcceptNotificationHandler : IItemShareAcceptNotificationHandler
    {
        private readonly IMediator _mediator;

        public ItemShareAcceptNotificationHandler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public Task ProcessEvent(Event eventData)
        {
            // Only the first item id is used. A null ItemIds, or an id for which IsEmpty holds,
            // ends handling with nothing published.
            var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();
            if (itemId is not { } id || id.IsEmpty())
            {
                return Task.CompletedTask;
            }

            var shareNotification = new ShareNotificationData
            {
                ItemId = id,
                Type = NotificationType.TeamShareInvite,
                ShareType = ShareType.OTM,
                UpdatedAt = eventData.Attributes.SentAt,
                ShareReceiver = eventData.Attributes.UserEmail,
                SharerEmail = string.Empty
            };

            // Both Publish calls are made before either task is awaited. The returned task
            // finishes only when both have, and a failure in either one faults it.
            return Task.WhenAll(
                _mediator.Publish(new ShareNotificationReceived(shareNotification)),
                _mediator.Publish(new ItemShareAcceptEventReceived(id)));
        }
    }
}
