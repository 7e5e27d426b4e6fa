/*
 * Signals a new pending item share by publishing a parameterless ItemShareNewPendingEventReceived,
 * the type from EvriLix.Data.Tray.Events.NotificationCenter as fixed by the alias. The event's
 * attributes are ignored, so subscribers get no item id or sender.
 */
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;
using ItemShareNewPendingEventReceived =
    EvriLix.Data.Tray.Events.NotificationCenter.ItemShareNewPendingEventReceived;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

[AppScope(Scope.App, true, AppUsing.App)]
public class ItemShareNewPendingNotificationHandler : IItemShareNewPendingNotificationHandler
{
    private readonly IMediator _mediator;

    public ItemShareNewPendingNotificationHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task ProcessEvent(Event eventData)
    {
        // Publish reaches every notification handler registered for this event type.
        return _mediator.Publish(new ItemShareNewPendingEventReceived());
    }
}
