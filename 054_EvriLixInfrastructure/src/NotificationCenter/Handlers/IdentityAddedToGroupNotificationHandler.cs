/*
 * Publishes an IdentityAddedToGroupEventReceived MediatR notification when the notification center
 * reports an identity added to a group. It passes the first item id, user email, group title and
 * send time.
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
public class IdentityAddedToGroupNotificationHandler : IIdentityAddedToGroupNotificationHandler
{
    private readonly IMediator _mediator;

    public IdentityAddedToGroupNotificationHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task ProcessEvent(Event eventData)
    {
        // A null ItemIds list yields null and returns early. An empty list yields default(Guid),
        // which goes on to the IsEmpty check instead.
        var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();
        if (!itemId.HasValue || itemId.Value.IsEmpty())
            return Task.CompletedTask;
        
        return _mediator.Publish(new IdentityAddedToGroupEventReceived(
            itemId.Value,
            eventData.Attributes.UserEmail,
            eventData.Attributes.GroupTitle,
            eventData.Attributes.SentAt));
    }
}
