/*
 * Turns a group-share-created notification-center event into a LockerSharedForGroupEventReceived
 * MediatR notification. It uses the first listed item id plus the event's send time, group title
 * and user email, and drops events without a usable item id by returning a completed task.
 */
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

[AppScope(Scope.App, true, AppUsing.App)]
public class GroupShareCreatedNotificationHandler : IGroupShareCreatedNotificationHandler
{
    private readonly IMediator _mediator;

    public GroupShareCreatedNotificationHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task ProcessEvent(Event eventData)
    { 
        // Only the first item id is used. A null ItemIds gives null here, but an empty list gives
        // default(Guid), which HasValue does not catch, so the IsEmpty check is also needed.
        var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();
        if (!itemId.HasValue || itemId.Value.IsEmpty())
            return Task.CompletedTask;
        
        return _mediator.Publish(new LockerSharedForGroupEventReceived(
            itemId.Value,
            eventData.Attributes.SentAt,
            eventData.Attributes.GroupTitle,
            eventData.Attributes.UserEmail));
    }
}
