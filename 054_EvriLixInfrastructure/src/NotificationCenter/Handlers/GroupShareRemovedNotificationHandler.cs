/*
 * Maps a group-share-removed event to a GroupItemKeyRevokedEventReceived MediatR notification
 * built from the first item id, user email, group title and send time. Without a usable item id it
 * returns a completed task and publishes nothing.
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
public class GroupShareRemovedNotificationHandler : IGroupShareRemovedNotificationHandler
{
    private readonly IMediator _mediator;

    public GroupShareRemovedNotificationHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task ProcessEvent(Event eventData)
    {
        var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();
        if (!itemId.HasValue || itemId.Value.IsEmpty())
            return Task.CompletedTask;
        
        // The argument order differs from the group-share-created handler: email comes before
        // title and the time comes last. It must stay matched to this event's constructor.
        return _mediator.Publish(new GroupItemKeyRevokedEventReceived(itemId.Value, 
            eventData.Attributes.UserEmail, eventData.Attributes.GroupTitle, eventData.Attributes.SentAt));
    }
}
