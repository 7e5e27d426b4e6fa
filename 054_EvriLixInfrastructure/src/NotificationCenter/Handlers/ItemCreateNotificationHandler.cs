/*
 * Translates an item-create event into a LockerAccessGranted request sent with MediatR Send, so
 * one request handler processes it rather than every notification handler. The item id is passed
 * on without an emptiness check.
 */
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

[AppScope(Scope.App, true, AppUsing.App)]
public class ItemCreateNotificationHandler : IItemCreateNotificationHandler
{
    private readonly IMediator _mediator;

    public ItemCreateNotificationHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task ProcessEvent(Event eventData)
    {
        return _mediator.Send(new LockerAccessGranted(eventData.Attributes.ItemId));
    }
}
