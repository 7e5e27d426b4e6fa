using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.MediatorMessages;

namespace EvriLix.Cloud.RalveRia.Services;

/// <summary>
/// Connects keychain and organization events to the initializer. Keychain creation and keychain
/// unlock both lead to the same unlock step; a lock releases the instances.
/// </summary>
public class RalveRiaInitializerMessageHandler : INotificationHandler<UserKeyChainCreated>,
                                               INotificationHandler<UserKeyChainUnlocked>,
                                               INotificationHandler<RalveRiaInitializeAccountMessage>,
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

    public Task Handle(RalveRiaInitializeAccountMessage notification, CancellationToken cancellationToken)
    {
        return _inlCoreInitializer.DeInitialize();
    }

    /// <summary>
    /// Throws RalveRiaNotInitializedException if the session has not been unlocked yet.
    /// </summary>
    public Task Handle(UserIncludedInOrganizationMessage request, CancellationToken cancellationToken)
    {
        return _inlCoreInitializer.UpgradeUnlockedWithB2BData();
    }
}
