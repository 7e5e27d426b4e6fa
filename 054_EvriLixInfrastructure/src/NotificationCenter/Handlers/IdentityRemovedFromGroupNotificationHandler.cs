/*
 * Publishes an IdentityRemovedFromGroupEventReceived MediatR notification for an
 * identity-removed-from-group event, using the first item id. Events with no usable item id
 * complete without publishing.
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
public class IdentityRemovedFromGroupNotificationHandler : IIdentityRemovedFromGroupNotificationHandler
{
    private readonly IMediator _mediator;

    public IdentityRemovedFromGroupNotificationHandler(IMediator mediator)
    {
        _mediator = mediator;
    }

    public Task ProcessEvent(Event eventData)
    {
        var itemId = eventData.Attributes.ItemIds?.FirstOrDefault();
        if (!itemId.HasValue || itemId.Value.IsEmpty())
            return Task.CompletedTask;
        
        // Unlike the identity-added handler, this constructor takes group title before user email.
        // Both are strings, so swapping them would still compile.
        return _mediator.Publish(new IdentityRemovedFromGroupEventReceived(
            itemId.Value,
            eventData.Attributes.GroupTitle,
            eventData.Attributes.UserEmail,
            eventData.Attributes.SentAt));
    }
}
