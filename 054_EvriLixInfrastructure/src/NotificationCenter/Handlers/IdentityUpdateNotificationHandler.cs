/*
 * Forwards an identity-update event as IdentityUpdateEventReceived only when it concerns the
 * identity of the key chain manager's current key chain. Updates for any other identity are
 * ignored.
 */
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Extensions;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Infrastructure.NotificationCenter.Contracts;
using EvriLix.Infrastructure.NotificationCenter.Models;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.NotificationCenter.Handlers;

[AppScope(Scope.App, true, AppUsing.App)]
public class IdentityUpdateNotificationHandler : IIdentityUpdateNotificationHandler
{
    private readonly IKeyChainManager _keyChainManager;
    private readonly IMediator _mediator;

    public IdentityUpdateNotificationHandler(
        IMediator mediator,
        IKeyChainManager keyChainManager)
    {
        _mediator = mediator;
        _keyChainManager = keyChainManager;
    }

    public Task ProcessEvent(Event eventData)
    {
        // Also returns early when no key chain is loaded. The null-conditional then yields null,
        // which never equals the event's identity id.
        if (eventData.Attributes.IdentityId.IsEmpty() || _keyChainManager.KeyChain?.IdentityId != eventData.Attributes.IdentityId)
            return Task.CompletedTask;

        return _mediator.Publish(new IdentityUpdateEventReceived(eventData.Attributes.IdentityId));
    }
}
