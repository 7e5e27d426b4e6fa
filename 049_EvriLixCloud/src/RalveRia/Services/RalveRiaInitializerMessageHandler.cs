using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Data.Tray.Events;

namespace EvriLix.Cloud.RalveRia.Services;

/// <summary>
/// Connects keychain and organization events to the initializer. Keychain creation and keychain
/// unlock both lead to the same unlock step.
/// </summary>
public class RalveRiaInitializerMessageHandler : INotificationHandler<UserKeyChainCreated>,
                                               INotificationHandler<UserKeyChainUnlocked>,
                                               IRequestHandler<UserIncludedInOrganizationMessage>
{
    private readonly INLCoreInitializer _inlCoreInitializer;

    public RalveRiaInitializerMessageHandler(INLCoreInitializer inlCoreInitializer)
    {
        _inlCoreInitializer = inlCoreInitializer;
    }

    public Task Handle(UserKeyChainCreated notification, CancellationToken cancellationToken)
    {
        return _inlCoreInitializer.InitializeUnlocked();
    }

    public Task Handle(UserKeyChainUnlocked notification, CancellationToken cancellationToken)
    {
        return _inlCoreInitializer.InitializeUnlocked();
    }

    /// <summary>
    /// Throws RalveRiaNotInitializedException if the session has not been unlocked yet.
    /// </summary>
    public Task Handle(UserIncludedInOrganizationMessage request, CancellationToken cancellationToken)
    {
        return _inlCoreInitializer.UpgradeUnlockedWithB2BData();
    }
}
