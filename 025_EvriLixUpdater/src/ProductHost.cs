/*
 * Connects one update-service RPC session to the rest of the app. The constructor builds a
 * ProductIpcServer over the session and assigns seven callbacks to it. The update service invokes
 * these callbacks as an update moves from found to downloaded to installed or failed. Each
 * callback logs, and some of them set the action field on the incoming message to tell the service
 * what to do next. Most of them publish a MediatR notification for the rest of the app and then
 * return RpcResult.Success. UpdaterServiceClient creates one host per session through its factory
 * and disposes it when that session is cleared.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.UpdateService.Data.Json;
using Melranex.Communication.UpdateService.Product;

namespace EvriLix.Updater;

internal class ProductHost : IDisposable
{
    private readonly IExceptionHandler<ProductHost> _exceptionHandler;

    private readonly IRuntimeInformation _runtimeInformation;

    /// <summary>
    /// This host creates and owns the server. Dispose detaches the callbacks from it and disposes
    /// it.
    /// </summary>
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

        // The server is bound to the session passed in, so each ProductHost instance serves only
        // that one session.
        _productServer = new ProductIpcServer(session)
        {
            OnUpdatesFound = OnUpdatesFound,
            OnUpdatesDownloaded = OnUpdatesDownloaded,
            OnNoUpdatesFound = OnNoUpdatesFound,
            OnAppShutdownRequired = OnAppShutdownRequired,
            OnSystemRebootRequired = OnSystemRebootRequired,
            OnUpdatesInstalled = OnUpdatesInstalled,
            OnUpdatesFailedToInstall = OnUpdatesFailed
        };
    }

    private async Task<RpcResult> OnUpdatesFailed(UpdateInstallResultMessage updateInstallResult)
    {
        // An exit code of -2 is acknowledged silently: nothing is reported and nothing is
        // published. Every other code is reported as an error and announced with
        // AppUpdateFailedMessage. Both paths answer the service with Success.
        if (updateInstallResult.ExitCode == -2)
        {
            return RpcResult.Success();
        }

        _exceptionHandler.HandleAsError(new UpdateFailedException(updateInstallResult.Version, updateInstallResult.ExitCode));

        await _mediator.Publish(new AppUpdateFailedMessage());

        return RpcResult.Success();
    }

    private async Task<RpcResult> OnUpdatesFound(UpdateFoundMessage updateInfo)
    {
        _logger.LogInformation("Update found. Version - {UpdateVersion}", updateInfo.Version);

        // The debug check comes before the version comparison, so a debug build cancels every
        // offered update, even a newer one.
        if (_runtimeInformation.IsDebug())
        {
            _logger.LogInformation("Cancelling update, because this is a debug build.");
            updateInfo.DownloadAction = DownloadAction.Cancel;
            return RpcResult.Success();
        }

        // If the offered version is "1.2.0" and the current version is 1.2.0, then 1.2.0 <= 1.2.0
        // and the download is cancelled. If "1.3.0" is offered, it is downloaded. A string that
        // TryParse rejects skips this branch, so the update still goes to Download.
        if (Version.TryParse(updateInfo.Version, out Version? offeredVersion)
            && offeredVersion <= CoreSettings.Version)
        {
            _logger.LogInformation(
                "Cancelling update: offered version {Offered} is not newer than current {Current}.",
                offeredVersion,
                CoreSettings.Version);
            updateInfo.DownloadAction = DownloadAction.Cancel;
            return RpcResult.Success();
        }

        // Setting this field on the received message is how the reply tells the service to go
        // ahead with the download. Subscribers are only notified after the decision is made.
        updateInfo.DownloadAction = DownloadAction.Download;

        await _mediator.Publish(new AppUpdateFoundMessage());

        return RpcResult.Success();
    }

    private Task<RpcResult> OnUpdatesDownloaded(UpdateDownloadedMessage updateInfo)
    {
        _logger.LogInformation("Update downloaded. Version - {UpdateVersion}", updateInfo.Version);
        _logger.LogDebug("Downloaded here -> {UpdateInfo}", updateInfo.Path);

        // Every downloaded update is approved for install without publishing anything. The result
        // is already complete, so it is wrapped with AsTask instead of making the method async.
        updateInfo.InstallAction = InstallAction.Install;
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
        _logger.LogInformation("App shutdown required from updater. Version - {UpdateVersion}", updateInfo.Version);

        // The updater's reported path is passed on as ExePath, so subscribers know which
        // executable the shutdown concerns.
        await _mediator.Publish(new AppUpdateShutdownRequestedMessage
        {
            ExePath = updateInfo.Path
        });

        return RpcResult.Success();
    }

    private async Task<RpcResult> OnSystemRebootRequired(UpdateInstallResultMessage updateInfo)
    {
        _logger.LogInformation("System reboot required from updater. Version - {UpdateVersion}", updateInfo.Version);

        await _mediator.Publish(new AppUpdateSystemRebootRequestedMessage());

        return RpcResult.Success();
    }

    private async Task<RpcResult> OnUpdatesInstalled(UpdateInstallResultMessage updateInfo)
    {
        _logger.LogInformation("Update successfully installed. Version - {UpdateVersion}", updateInfo.Version);

        await _mediator.Publish(new AppUpdateFinishedMessage());


        return RpcResult.Success();
    }


    public void Dispose()
    {
        // The guard lets Dispose be called more than once, for example from ClearSession and later
        // from UpdaterServiceClient.Dispose, without disposing the server twice.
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

        // The handlers are removed before the server is disposed.
        _productServer.Dispose();

        _disposed = true;
    }
}
