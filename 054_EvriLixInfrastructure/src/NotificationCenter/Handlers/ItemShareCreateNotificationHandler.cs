/*
 * Forwards a share-create event to the mediator as ItemShareCreateEventReceived, using the event's
 * first item id.
 */
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;
using System.Linq;
using System.Threading.Tasks;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers
{
    [AppScope(Scope.Single, true, AppUsing.Yes)]
    public class ItemShareCreateNotificationHandler : IItemShareCreateNotificationHandler
    {
        private readonly IMediator _mediator;

        public ItemShareCreateNotificationHandler(IMediator mediator)
        {
            _mediator = mediator;
        }

        public Task ProcessEvent(Event eventData)
        {
            var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();

            // A null ItemIds, or an id for which IsEmpty holds, returns a completed task and
            // publishes nothing.
            if (itemId is not { } id || id.IsEmpty())
            {
                return Task.CompletedTask;
            }

            // The mediator's task is returned unchanged, so its failures reach the caller.
            return _mediator.Publish(new ItemShareCreateEventReceived(id));
        }
    }
}
