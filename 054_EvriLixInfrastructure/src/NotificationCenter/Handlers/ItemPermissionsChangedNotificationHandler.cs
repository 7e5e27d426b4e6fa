/*
 * Turns an incoming notification-center event into an in-process MediatR notification about
 * changed item permissions, dropping events whose item id is empty.
 */
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers
{
    [AppScope(Scope.Local)]
    public class ItemPermissionsChangedNotificationHandler : IItemPermissionsChangedNotificationHandler
    {
        private readonly IMediator _mediator;

        public ItemPermissionsChangedNotificationHandler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public Task ProcessEvent(Event eventData)
        {
            // Events without an item id finish at once, so nothing is published with an empty id.
            if (eventData.Attributes.ItemId.IsEmpty())
            {
                return Task.CompletedTask;
            }
            // Returning the Publish task lets callers awaiting ProcessEvent wait for the
            // notification handlers.
            return _mediator.Publish(new ItemPermissionsChangedEventReceived(eventData.Attributes.ItemId));
        }
    }
}
