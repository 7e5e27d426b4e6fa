/*
 * Bridges the update service's IPC callbacks to the rest of the application. The constructor
 * builds a ProductIpcServer on the given RpcSession and wires one private method to each update
 * event. Each callback logs and may record a decision on the incoming message, such as the
 * download or install action. It then publishes a MediatR notification and answers
 * RpcResult.Success. The shutdown callback passes the installer path on to
 * InteractiveUpdateLauncher.Handle through AppUpdateShutdownRequestedMessage. Dispose detaches the
 * callbacks and disposes the server, once.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Core;
using EvriLix.Shared.Core.Extensions.Async;
using EvriLix.Shared.Data;
using EvriLix.Updater.Exceptions;
using MelranexSecurity.Communication.Ipc.Core;
using MelranexSecurity.Communication.UpdateService.Data.Enums;
using MelranexSecurity.Communication.UpdateService.Data.Json;
using MelranexSecurity.Communication.UpdateService.Product;

namespace EvriLix.Updater.Services;
internal class ProductHost : IDisposable
{
    /// <summary>
    /// Installer exit code read as a user cancel; OnUpdatesFailed ends quietly for it.
    /// </summary>
    private const int USER_CANCEL_EXIT_CODE = -2;

    private readonly IExceptionHandler<ProductHost> _exceptionHandler;
    private readonly IRuntimeInformation _runtimeInformation;
    private readonly ProductIpcServer _productServer;
    private readonly ILogger<ProductHost> _logger;
    private readonly IMediator _mediator;
    private bool _disposed;

    public ProductHost(
        IExceptionHandler<ProductHost> exceptionHandler,
        IRuntimeInformation runtimeInformation,
        ILogger<ProductHost> logger,
        RpcSession session,
        IMediator mediator)
    {
        _exceptionHandler = exceptionHandler;
        _runtimeInformation = runtimeInformation;
        _logger = logger;
        _mediator = mediator;

        _productServer = new ProductIpcServer(session)
        {
            OnUpdatesFound = OnUpdatesFound,
            OnUpdatesDownloaded = OnUpdatesDownloaded,
            OnNoUpdatesFound = OnNoUpdatesFound,
            OnAppShutdownRequired = OnAppShutdownRequired,
            OnSystemRebootRequired = OnSystemRebootRequired,
            OnUpdatesInstalled = OnUpdatesInstalled,
            OnUpdatesFailedToInstall = OnUpdatesFailed,
        };
    }

    private async Task<RpcResult> OnUpdatesFailed(UpdateInstallResultMessage updateInstallResult)
    {
        // A cancel is acknowledged with no error report and no AppUpdateFailedMessage. Any other
        // code, e.g. 1, becomes an UpdateFailedException carrying the version and code, is handled
        // as an error, and is then published as a failure.
        if (updateInstallResult.ExitCode == USER_CANCEL_EXIT_CODE)
        {
            return RpcResult.Success();
        }

        var exception = new UpdateFailedException(updateInstallResult.Version, updateInstallResult.ExitCode);
        _exceptionHandler.HandleAsError(exception);
        await _mediator.Publish(new AppUpdateFailedMessage());
        return RpcResult.Success();
    }

    private async Task<RpcResult> OnUpdatesFound(UpdateFoundMessage updateInfo)
    {
        // The doubled braces in the interpolated string leave a literal {UpdateVersion}
        // placeholder, so the version is still passed to the logger as a structured argument.
        _logger.LogInformation($"Update found. Version - {{UpdateVersion}}", updateInfo.Version);

        // Debug builds answer NO_DOWNLOAD and publish nothing.
        if (_runtimeInformation.IsDebug())
        {
            _logger.LogInformation("Cancelling update, because this is a debug build.");
            updateInfo.DownloadAction = DownloadAction.NO_DOWNLOAD;
            return RpcResult.Success();
        }

        // Only a parseable version that is not newer blocks the download. Offered "2.1.0" against
        // a current 2.1.0 gives NO_DOWNLOAD, "2.1.1" gives DOWNLOAD, and a string System.Version
        // cannot parse also falls through to DOWNLOAD.
        if (System.Version.TryParse(updateInfo.Version, out var offeredVersion)
            && offeredVersion <= ApplicationSettings.CoreSettings.Version)
        {
            _logger.LogInformation("Cancelling update: offered version {Offered} is not newer than current {Current}.",
                offeredVersion, ApplicationSettings.CoreSettings.Version);
            updateInfo.DownloadAction = DownloadAction.NO_DOWNLOAD;
            return RpcResult.Success();
        }

        // The decision is recorded on the message itself, and AppUpdateFoundMessage is published
        // only when a download is chosen.
        updateInfo.DownloadAction = DownloadAction.DOWNLOAD;
        await _mediator.Publish(new AppUpdateFoundMessage());
        return RpcResult.Success();
    }

    private Task<RpcResult> OnUpdatesDownloaded(UpdateDownloadedMessage updateInfo)
    {
        _logger.LogInformation("Update downloaded. Version - {UpdateVersion}", updateInfo.Version);
        _logger.LogDebug("Downloaded here -> {UpdateInfo}", updateInfo.Path);

        // Every downloaded update is marked for installation, and no notification is published
        // here.
        updateInfo.InstallAction = InstallAction.INSTALL;
        return RpcResult.Success().AsTask();
    }

    private async Task<RpcResult> OnNoUpdatesFound()
    {
        _logger.LogInformation("No updates found.");
        await _mediator.Publish(new NoUpdatesFoundMessage());
        return RpcResult.Success();
    }

    private async Task<RpcResult> OnAppShutdownRequired(UpdateInstallResultMessage updateInfo)
    {
        _logger.LogInformation($"App shutdown required from updater. Version - {{UpdateVersion}}", updateInfo.Version);
        // The installer path from the result becomes ExePath, which InteractiveUpdateLauncher
        // stores, verifies and registers for a deferred silent run.
        await _mediator.Publish(new AppUpdateShutdownRequestedMessage { ExePath = updateInfo.Path });
        return RpcResult.Success();
    }

    private async Task<RpcResult> OnSystemRebootRequired(UpdateInstallResultMessage updateInfo)
    {
        _logger.LogInformation($"System reboot required from updater. Version - {{UpdateVersion}}", updateInfo.Version);
        await _mediator.Publish(new AppUpdateSystemRebootRequestedMessage());
        return RpcResult.Success();
    }

    private async Task<RpcResult> OnUpdatesInstalled(UpdateInstallResultMessage updateInfo)
    {
        _logger.LogInformation($"Update successfully installed. Version - {{UpdateVersion}}", updateInfo.Version);
        await _mediator.Publish(new AppUpdateFinishedMessage());
        return RpcResult.Success();
    }

    public void Dispose()
    {
        // Makes Dispose idempotent, so a second call does not unsubscribe or dispose the server
        // again.
        if (_disposed)
        {
            return;
        }

        _productServer.OnUpdatesFound -= OnUpdatesFound;
        _productServer.OnUpdatesDownloaded -= OnUpdatesDownloaded;
        _productServer.OnNoUpdatesFound -= OnNoUpdatesFound;
        _productServer.OnAppShutdownRequired -= OnAppShutdownRequired;
        _productServer.OnSystemRebootRequired -= OnSystemRebootRequired;
        _productServer.OnUpdatesInstalled -= OnUpdatesInstalled;
        _productServer.OnUpdatesFailedToInstall -= OnUpdatesFailed;
        _productServer.Dispose();

        _disposed = true;
    }
}
