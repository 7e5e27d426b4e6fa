/*
 * Reports the app's state to the Windows Cloud Filter API in two ways: a sync status with an
 * optional description, set on the sync root path, and a provider status, set through the
 * connection key. The lock, unlock and shutdown calls build a sync status. SetStatus and the
 * ApplicationStateChanged handler each map their own enum to a provider status and share one path
 * that skips the update until a connection key exists. Failures from either API go to the
 * exception handler rather than out of those methods.
 */
using Windows.Win32.Storage.CloudFilters;

using System.Runtime.InteropServices;

using Microsoft.Extensions.Logging;

using MediatR;

using EvriLix.CloudFilter.Services;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Enums.CloudFilter;
using EvriLix.Shared.Data;

using SyncStatus = EvriLix.Shared.Data.SyncStatus;

namespace EvriLix.CloudFilter.Services;

/// <summary>
/// As a MediatR notification handler, it turns each published application state change into a
/// provider status update.
/// </summary>
internal class SyncProviderStatusService(
    SyncRootManager syncRootManager,
    ISyncRootPathProvider pathProvider,
    ILogger<SyncProviderStatusService> logger,
    Shared.Contracts.IExceptionHandler<SyncProviderStatusService> exceptionHandler
    ) : ISyncProviderStatusService, MediatR.INotificationHandler<ApplicationStateChanged>
{
    public void ReportSyncStatusAsLocked()
    {
        ReportSyncStatus(SyncStatus.Locked, "EvriLix is locked. Unlock it to access your files.");
    }

    public void ReportSyncStatusAsUnlocked()
    {
        ReportSyncStatus(SyncStatus.Unlocked, null);
    }

    public void ReportSyncStatusAsShutDown()
    {
        ReportSyncStatus(SyncStatus.ShutDown, "EvriLix application is not running.");
    }

    private unsafe void ReportSyncStatus(SyncStatus code, string? description)
    {
        try
        {
            // StructSize is taken from the marshalled layout so the API can check which struct it
            // receives. Zero offsets and lengths mean no description or device id follows the
            // fixed fields.
            var s = new CF_SYNC_STATUS
            {
                StructSize = (uint)Marshal.SizeOf<CF_SYNC_STATUS>(),
                Code = (uint)code,
                DescriptionOffset = 0,
                DescriptionLength = 0,
                DeviceIdOffset = 0,
                DeviceIdLength = 0,
            };

            // A description travels after the fixed fields in one block, which SyncStatusBuffer lays
            // out; without one the fixed fields above are reported alone.
            using var withDescription = new Shared.CloudFilterHelper.SyncStatusBuffer((uint)code, description);
            // The stack struct s lives until the method returns, so its address stays valid for
            // the call. The buffer is disposed only when the method exits, after the call and the
            // result check.
            var hr = Windows.Win32.PInvoke.CfReportSyncStatus(pathProvider.GetRootPath(), withDescription.Pointer != null ? withDescription.Pointer : &s);
            // A failing HRESULT becomes an exception here so that the catch below handles it.
            hr.ThrowOnFailure();
        }
        catch (Exception ex)
        {
            // Nothing is rethrown from this method, so lock, unlock and shutdown calls return
            // normally even when reporting fails.
            exceptionHandler.HandleAsError(ex, "Failed to report sync status");
        }
    }

    public void SetStatus(SyncRootStatus status)
    {
        // The mapping runs outside SetStatusImpl's try block. An unknown status therefore throws
        // out of SetStatus instead of reaching the exception handler.
        var cloudFilterStatus = MapToCloudFilterStatus(status);
        SetStatusImpl(cloudFilterStatus);
    }

    private void SetStatusImpl(CF_SYNC_PROVIDER_STATUS status)
    {
        try
        {
            // we can't set the status if not connected.
            if (syncRootManager.ConnectionKey == 0)
            {
                // The update is dropped rather than queued, so a status set before connecting is
                // lost.
                return;
            }

            logger.LogDebug("Changing sync provider status to {Status}", status);
            Windows.Win32.PInvoke.CfUpdateSyncProviderStatus(new CF_CONNECTION_KEY(syncRootManager.ConnectionKey), status).ThrowOnFailure();
        }
        catch (Exception ex)
        {
            exceptionHandler.HandleAsError(ex, "Unable to change sync provider status to " + status);
        }
    }

    /// <summary>
    /// Each SyncRootStatus maps to exactly one provider status of the same meaning. Unlisted values
    /// throw instead of guessing.
    /// </summary>
    private static CF_SYNC_PROVIDER_STATUS MapToCloudFilterStatus(SyncRootStatus status)
    {
        return status switch
        {
            SyncRootStatus.Disconnected => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_DISCONNECTED,
            SyncRootStatus.Idle => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_IDLE,
            SyncRootStatus.PopulateNamespace => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_POPULATE_NAMESPACE,
            SyncRootStatus.PopulateMetadata => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_POPULATE_METADATA,
            SyncRootStatus.PopulateContent => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_POPULATE_CONTENT,
            SyncRootStatus.SyncIncremental => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_SYNC_INCREMENTAL,
            SyncRootStatus.SyncFull => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_SYNC_FULL,
            SyncRootStatus.ConnectivityLost => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_CONNECTIVITY_LOST,
            SyncRootStatus.ClearFlags => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_CLEAR_FLAGS,
            SyncRootStatus.Terminated => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_TERMINATED,
            SyncRootStatus.Error => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_ERROR,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, "Unknown sync root status")
        };
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Every paused, locked or connecting state, and SyncResume too, reads as disconnected.
        // Both connected states read as idle. A sync in progress combines two flags, SYNC_FULL |
        // POPULATE_NAMESPACE. Any other state clears the flags instead of throwing.
        var cloudFilterStatus = notification.NewState switch
        {
            AppState.Uninitialized or
            AppState.SyncEngineConnecting or
            AppState.SyncPausedNetworkMeteredOff or
            AppState.SyncPausedNetworkOffline or
            AppState.SyncPausedBatterySaverOn or
            AppState.Locked or
            AppState.SyncPause or
            AppState.SyncResume => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_DISCONNECTED,
            AppState.LockedSyncEngineConnected => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_IDLE,
            AppState.UnlockedSyncEngineConnected => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_IDLE,
            AppState.UnlockedSyncInProgress => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_SYNC_FULL | CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_POPULATE_NAMESPACE,
            AppState.UnlockedSyncOffline => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_CONNECTIVITY_LOST,
            AppState.SyncError => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_ERROR,
            _ => CF_SYNC_PROVIDER_STATUS.CF_PROVIDER_STATUS_CLEAR_FLAGS,
        };

        SetStatusImpl(cloudFilterStatus);
        // The update runs synchronously, so an already completed task is returned.
        return Task.CompletedTask;
    }
}
