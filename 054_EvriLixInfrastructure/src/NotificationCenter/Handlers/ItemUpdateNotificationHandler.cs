/*
 * Mirrors the delete handler for updates. A non-empty item id that matches one of the user's
 * organization groups is published as GroupItemUpdated, any other as ItemUpdateEventReceived, and
 * an empty id publishes nothing.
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
public class ItemUpdateNotificationHandler : IItemUpdateNotificationHandler
{
    private readonly IMediator _mediator;
    private readonly IOrganizationGroupsManager _organizationGroupsManager;

    public ItemUpdateNotificationHandler(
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

        // Group ids and item ids arrive in the same ItemId attribute, so membership in UserGroups
        // is what tells them apart. A group update never also publishes ItemUpdateEventReceived.
        if (_organizationGroupsManager.UserGroups.Any(g => g.Id == eventData.Attributes.ItemId))
            return _mediator.Publish(new GroupItemUpdated(eventData.Attributes.ItemId));

        return _mediator.Publish(new ItemUpdateEventReceived(eventData.Attributes.ItemId));
    }
}
