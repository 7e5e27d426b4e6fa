/*
 * Routes an item-delete event. An id that matches one of the user's organization groups is
 * published as GroupItemDeleted, and any other non-empty id as ItemDeleteEventReceived. The group
 * list is read from the organization groups manager at call time, so the outcome depends on what
 * that manager holds when the event arrives.
 */
using System.Linq;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Data.Tray.Contracts.Organizations;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

[AppScope(Scope.App, true, AppUsing.App)]
public class ItemDeleteNotificationHandler : IItemDeleteNotificationHandler
{
    private readonly IMediator _mediator;
    private readonly IOrganizationGroupsManager _organizationGroupsManager;

    public ItemDeleteNotificationHandler(
        IMediator mediator,
        IOrganizationGroupsManager organizationGroupsManager)
    {
        _mediator = mediator;
        _organizationGroupsManager = organizationGroupsManager;
    }

    public Task ProcessEvent(Event eventData)
    {
        if (eventData.Attributes.ItemId.IsEmpty())
            return Task.CompletedTask;

        // The group check comes first, so a deleted group id never also produces
        // ItemDeleteEventReceived.
        if (_organizationGroupsManager.UserGroups.Any(g => g.Id == eventData.Attributes.ItemId))
            return _mediator.Publish(new GroupItemDeleted(eventData.Attributes.ItemId));

        return _mediator.Publish(new ItemDeleteEventReceived(eventData.Attributes.ItemId));
    }
}
