/*
 * Brings the current user's sync root into a registered, connected state and takes it down again,
 * driving ISyncRootManager together with the COM registrar, the sync engine and the path provider.
 * Connect sets the user first and defers when an unregistered root has no identity yet. It then
 * repairs or registers the root, updates an outdated one in user mode, connects, and makes the
 * path provider reopen the root directory. Registering, a repair and each update path ask the sync
 * engine for a mark reset or a rescan. Failures in Connect and Disconnect are reported, shown to
 * the user and end the application.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

internal class SyncRootRegistrar : ISyncRootRegistrar
{
    private readonly IExceptionHandler<SyncRootRegistrar> _exceptionHandler;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IMessageBoxWrapper _messageBoxWrapper;
    private readonly ILogger<SyncRootRegistrar> _logger;
    private readonly ISyncRootManager _syncRootManager;
    private readonly ISyncRootPathProvider _syncRootPathProvider;
    private readonly ISyncEngineManager _syncEngineManager;
    private readonly IMediator _mediator;
    private readonly IComRegistrar _comRegistrar;
    private readonly ISyncRootIdentityProvider _syncRootIdentityProvider;
    private readonly IUserKeyPairManager _userKeyPairManager;

    public SyncRootRegistrar(
        IExceptionHandler<SyncRootRegistrar> exceptionHandler,
        ICurrentUserProvider currentUserProvider,
        ILogger<SyncRootRegistrar> logger,
        ISyncRootManager syncRootManager,
        ISyncRootPathProvider syncRootPathProvider,
        ISyncEngineManager syncEngineManager,
        IMessageBoxWrapper messageBoxWrapper,
        IMediator mediator,
        IComRegistrar comRegistrar,
        ISyncRootIdentityProvider syncRootIdentityProvider,
        IUserKeyPairManager userKeyPairManager)
    {
        _userKeyPairManager = userKeyPairManager;
        _messageBoxWrapper = messageBoxWrapper;
        _exceptionHandler = exceptionHandler;
        _syncRootManager = syncRootManager;
        _syncRootPathProvider = syncRootPathProvider;
        _syncEngineManager = syncEngineManager;
        _mediator = mediator;
        _comRegistrar = comRegistrar;
        _syncRootIdentityProvider = syncRootIdentityProvider;
        _currentUserProvider = currentUserProvider;
        _logger = logger;
    }

    /// <summary>
    /// A default connection key means the manager has no live connection.
    /// </summary>
    public bool IsConnected => _syncRootManager.ConnectionKey != default;

    public async Task Connect(CancellationToken cancellationToken)
    {
        try
        {
            // Any exception here, including a missing current user, ends in the failure dialog and
            // application close below.
            await ConnectSyncRoot();
        }
        catch (Exception ex)
        {
            await HandleConnectFailure(ex, cancellationToken);
        }
    }

    private async Task HandleConnectFailure(Exception ex, CancellationToken cancellationToken)
    {
        var handlerOptions = new ExceptionHandlerOptions
        {
            DisplayMessage = "Unable to connect to the sync root",
            Severity = ExceptionSeverity.High,
            SendBugReport = true,
            ShowCrashHandler = false,
            ShowNotification = false,
        };
        _exceptionHandler.Handle(ex, handlerOptions);
        _messageBoxWrapper.ShowSyncRootConnectingFailure();

        // Shared by Connect and by the reconnect in RefreshSyncRootIdentity.
        await _mediator.Publish(new CloseApplicationMessage(), cancellationToken);
    }

    public async Task Disconnect(CancellationToken cancellationToken)
    {
        try
        {
            await DisconnectSyncRoot();
        }
        catch (Exception ex)
        {
            var handlerOptions = new ExceptionHandlerOptions
            {
                DisplayMessage = "Unable to disconnect from the sync root",
                Severity = ExceptionSeverity.High,
                SendBugReport = true,
                ShowCrashHandler = false,
                ShowNotification = false,
            };
            _exceptionHandler.Handle(ex, handlerOptions);
            _messageBoxWrapper.ShowSyncRootDisconnectingFailure();

            await _mediator.Publish(new CloseApplicationMessage(), cancellationToken);
        }
    }

    private async Task DisconnectSyncRoot()
    {
        // Stop the COM servers first, then disconnect the sync root.
        _comRegistrar.RevokeObjects();

        await _syncRootManager.Disconnect();
    }

    private async Task ConnectSyncRoot()
    {
        // Throws ArgumentNullException when no user is set, before anything about the sync root is
        // touched.
        InitializeSyncRootParameters();

        // Leave the sync root unregistered until its identity is available.
        if (!_syncRootManager.IsRegistered() && !_syncRootIdentityProvider.IsIdentityAvailable())
        {
            _logger.LogInformation("Deferring sync root creation until the journal ids are available.");
            return;
        }

        // A repair changes the root on disk, so the sync engine is asked to reset its marks.
        if (await _syncRootManager.ValidateAndRepairSyncRoot())
        {
            _syncEngineManager.RequestMarkReset();
        }

        if (!_syncRootManager.IsRegistered())
        {
            // New registration path: register, request a mark reset, create the COM objects or
            // registry entries, connect, then refresh the directory handle and file id. It returns
            // early, so the version check below applies only to a root that was already
            // registered.
            await _syncRootManager.Register();
            _syncEngineManager.RequestMarkReset();
            CreateComObjectsWhenUnlocked();
            await _syncRootManager.Connect();
            _syncRootPathProvider.ResolveSyncRootFileId();
            return;
        }

        // Only user mode compares the registered version and updates a root older than
        // CurrentSyncRootVersionForV4.
        if (AppModeReader.GetAppMode() == AppRuntimeMode.User)
        {
            if (_syncRootManager.GetSyncRootVersion() < CoreSettings.CurrentSyncRootVersionForV4)
            {
                await UpdateSyncRoot();
            }
        }
        _syncRootManager.EnsurePackageAumid();

        CreateComObjectsWhenUnlocked();
        await _syncRootManager.Connect();

        // Re-resolve the sync root file id after connecting.
        _syncRootPathProvider.ResolveSyncRootFileId();
    }

    private void CreateComObjectsWhenUnlocked()
    {
        // With the key pair unlocked, full COM objects are created. Otherwise only the registry
        // entries are written.
        if (_userKeyPairManager.IsKeyPairUnlocked())
        {
            _comRegistrar.CreateObjects();
            return;
        }

        // While the key pair is locked only the registry entries are written.
        _logger.LogInformation("Key pair is locked. Writing the sync root handlers without the COM objects.");
        _comRegistrar.CreateRegistryEntries();
    }

    /// <summary>
    /// Does nothing outside user mode, and nothing when the registered identity is not stale.
    /// </summary>
    public async Task RefreshSyncRootIdentity()
    {
        if (AppModeReader.GetAppMode() != AppRuntimeMode.User)
        {
            return;
        }

        try
        {
            if (!_syncRootIdentityProvider.IsRegisteredIdentityStale())
            {
                return;
            }

            await UpdateSyncRoot();
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to refresh the sync root identity");

            // Only a root left disconnected is reconnected; a failed reconnect goes through the
            // same dialog-and-close path as Connect, with no cancellation.
            if (!IsConnected)
            {
                // The update left the root disconnected; connect it again with the registered version.
                try
                {
                    _syncRootManager.EnsurePackageAumid();
                    await _syncRootManager.Connect();
                }
                catch (Exception connectEx)
                {
                    await HandleConnectFailure(connectEx, CancellationToken.None);
                }
            }
        }
    }

    public async Task UpdateSyncRoot()
    {
        _logger.LogInformation("The sync root needs update. Starting update.");

        // The rescan handle is held for the whole update and disposed in finally, even when a step
        // throws. It may be null.
        var descent = _syncEngineManager.RescanAfterExternalChanges("sync root update");

        try
        {
            // Disconnect, update, restore the package AUMID, then connect again, in that order.
            await _syncRootManager.Disconnect();

            await _syncRootManager.Update();

            _syncRootManager.EnsurePackageAumid();

            await _syncRootManager.Connect();
            _syncRootManager.IsRegistered();
        }
        finally
        {
            if (descent is not null)
            {
                await descent.DisposeAsync();
            }
        }

        // Reached only when every step succeeded, since exceptions propagate to the caller after
        // the finally block.
        _logger.LogInformation("The sync root update finished successfully.");
    }

    private void InitializeSyncRootParameters()
    {
        var currentUser = _currentUserProvider.User;
        ArgumentNullException.ThrowIfNull(currentUser);

        _syncRootManager.SetUser(currentUser.Id.ToString(), currentUser.Email);
    }
}
