/*
 * Connects the tray app to a separate update service over a named pipe, registers this product
 * with it, sends periodic heartbeats, runs update checks and release queries, and answers the
 * update events the service reports back. A connection is made on demand by
 * CheckAndConnectToService: InitializeSession finds the pipe (starting the service if needed),
 * opens a session, wires the event handlers onto a ProductIpcServer and reads the service
 * capabilities, then RegisterProduct checks the service version and registers. A non-null
 * _updateClient counts as "connected", and Shutdown clears it together with the channel, product
 * host and timer. Any public call after that reconnects. A session-expired RPC result is turned
 * into an exception by ProcessResult, and each caller catches it and calls Shutdown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Alphaleonis.Win32.Filesystem;
using Grpc.Core;
using Melranex.Common.Classes;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.Ipc.Data;
using Melranex.Communication.UpdateService.Data.Enums;
using Melranex.Communication.UpdateService.Data.Json;
using Melranex.Communication.UpdateService.Product;
using Melranex.Communication.UpdateService.Service;
using Melranex.Communication.UpdateService.Utils;
using EvriLix.Core;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.Data.Tray.Contracts.Communication;
using EvriLix.Data.Update.Enums;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Data.Update.Models;
using EvriLix.Shared.Contracts;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Exceptions;
using EvriLix.SysTray.Services.Update.Enums;
using EvriLix.SysTray.Services.Update.Exceptions;
using EvriLix.SysTray.Services.Update.ServiceController;
using EvriLix.SystemBase.Utils;
using Path = Alphaleonis.Win32.Filesystem.Path;
using StatusCode = Grpc.Core.StatusCode;
using Timer = System.Timers.Timer;
using Version = System.Version;

namespace EvriLix.SysTray.Services.Update.Clients;

[AppScope(Scope.Tray, false)]
public class MelranexUpdateServiceClient
{
    /// <summary>
    /// Passed to NamedPipeHelper.FindPipeToConnect, both on the first search and on the second
    /// search after the Windows service has been asked to start.
    /// </summary>
    private static readonly string[] UpdaterProcessNames =
    {
        "UpdaterWindowsService",
        "MelranexUpdateService",
    };

    /// <summary>
    /// Used as the timer Interval in milliseconds, so 10 minutes gives 600000 ms between
    /// heartbeats.
    /// </summary>
    private static readonly TimeSpan HeartbeatTimerPeriod = TimeSpan.FromMinutes(10);

    private readonly IMelranexLogger _logger;
    private readonly IBugsnagErrorLogger _bugsnagErrorLogger;
    private readonly IErrorMessageService _messageService;

    private readonly IMelranexUpdateServiceController _updateServiceController;
    private readonly IUpdateMessagingGrpcService _updateMessagingGrpcService;
    private readonly IFeatureToggleService _featureToggleService;
    private readonly IForceUpdateClientGrpcService _forceUpdateGrpcService;
    private readonly IMainAppInfoService _mainAppInfoService;

    /// <summary>
    /// CheckAndConnectToService treats a non-null client as an open connection and skips
    /// reconnecting. Shutdown sets it to null so the next call builds a new session.
    /// </summary>
    private UpdateServiceIpcClient _updateClient;
    /// <summary>
    /// Holds the event handlers wired in InitializeSession. Shutdown disposes it.
    /// </summary>
    private ProductIpcServer _productHost;
    private string _pipeChannel;
    /// <summary>
    /// Set to null when the capabilities RPC fails. RegisterProduct treats null the same as a
    /// version below the minimum.
    /// </summary>
    private ServiceCapabilitiesMessage _serviceCapabilities;
    /// <summary>
    /// Created anew by each Initialize. Shutdown stops and closes it, so after any heartbeat
    /// failure no more heartbeats are sent until Initialize runs again.
    /// </summary>
    private Timer _timer;
    /// <summary>
    /// Read by RegisterProduct and CheckForUpdates when building requests. Shutdown resets it to
    /// Invalid, so callers must store a channel after any Shutdown and before connecting.
    /// </summary>
    private UpdateChannel _updateChannel;

    public static string AppName => "EvriLix";

    public static Version AppVersion => ApplicationSettings.AssemblyVersion;

    public MelranexUpdateServiceClient(IErrorMessageService messageService,
        IMelranexUpdateServiceController updateServiceController,
        IUpdateMessagingGrpcService updateMessagingGrpcService,
        IFeatureToggleService featureToggleService,
        IForceUpdateClientGrpcService forceUpdateGrpcService,
        IMainAppInfoService mainAppInfoService,
        IBugsnagErrorLogger bugsnagErrorLogger,
        IMelranexLogger logger)
    {
        _messageService = messageService;
        _updateServiceController = updateServiceController;
        _updateMessagingGrpcService = updateMessagingGrpcService;
        _featureToggleService = featureToggleService;
        _forceUpdateGrpcService = forceUpdateGrpcService;
        _mainAppInfoService = mainAppInfoService;
        _bugsnagErrorLogger = bugsnagErrorLogger;
        _logger = logger;
    }

    /// <summary>
    /// Shutdown runs first to drop any earlier connection and stop an earlier timer. Because
    /// Shutdown resets the channel to Invalid, the channel has to be assigned after it.
    /// </summary>
    public async Task Initialize(UpdateChannel updateChannel)
    {
        Shutdown();
        _updateChannel = updateChannel;

        // The connection result is not checked: the timer starts even if connecting failed, and
        // HeartbeatTimer returns early while _updateClient is null.
        await CheckAndConnectToService();

        _timer = new Timer
        {
            Interval = HeartbeatTimerPeriod.TotalMilliseconds,
        };
        _timer.Elapsed += HeartbeatTimer;
        _timer.Start();
    }

    /// <summary>
    ///     Checks for updates. If an update is found, it starts downloading them.
    /// </summary>
    /// <param name="updateChannel">Desired update channel.</param>
    /// <param name="isManual">Was the update triggered manually by the user?</param>
    public Task<bool> CheckForUpdates(UpdateChannel updateChannel, bool isManual)
    {
        // Stored before checking because a reconnect inside CheckForUpdates registers the product
        // with _updateChannel.
        _updateChannel = updateChannel;
        return CheckForUpdates(isManual);
    }

    /// <summary>
    ///     De-initializes all communication with the UpdateService.
    /// </summary>
    public void Shutdown()
    {
        // Clearing _updateClient is what makes the next CheckAndConnectToService open a fresh
        // session. The timer is stopped and closed so no heartbeat fires against the dropped
        // connection.
        _updateChannel = UpdateChannel.Invalid;
        _updateClient = null;
        _productHost?.Dispose();
        _timer?.Stop();
        _timer?.Close();
    }

    /// <summary>
    /// Returns null when the connection cannot be made, when the RPC result is null or
    /// unsuccessful, or when anything throws. Any thrown error also shuts the connection down. The
    /// request uses the channel argument, not the stored _updateChannel, although a reconnect here
    /// still registers with _updateChannel.
    /// </summary>
    public async Task<ReleaseInfo> GetLatestRelease(UpdateChannel channel)
    {
        try
        {
            var initializeResult = await CheckAndConnectToService();
            if (!initializeResult.Success)
            {
                return null;
            }

            var request = new GetLatestReleaseMessage { Name = AppName, Channel = channel.GetEnumMemberValue() };

            var rpcResult = await _updateClient.GetLatestRelease(request);
            // The property pattern matches both a null result and one whose IsSuccess is false.
            if (rpcResult is not { IsSuccess: true })
            {
                return null;
            }

            return new ReleaseInfo()
            {
                Title = rpcResult.Message.Title,
                Description = rpcResult.Message.Description,
                Version = rpcResult.Message.Version.ToString(),
            };
        }
        catch (UpdateServiceSessionExpiredException)
        {
            Shutdown();
            _logger.Error("Session error, de-initializing update service connection.");
        }
        catch (Exception ex)
        {
            Shutdown();
            _logger.Error("Error while aquiring latest release information from the Update Service", ex);
        }

        return null;
    }

    /// <summary>
    /// Throws ArgumentNullException when no pipe is found or the session has no token.
    /// CheckAndConnectToService catches it, shows the connection error message and returns a failed
    /// result.
    /// </summary>
    private async Task InitializeSession()
    {
        _pipeChannel = await TryFindPipeToConnect();
        if (_pipeChannel == null)
        {
            throw new ArgumentNullException(nameof(_pipeChannel));
        }

        _updateClient = new UpdateServiceIpcClient(_pipeChannel);
        var session = await _updateClient.GetSessionAsync();
        if (session is not { Token: not null })
        {
            throw new ArgumentNullException(nameof(session));
        }

        // The handlers are attached right after the host is created from the session and before
        // the capability query, so they are in place before registration makes the product known
        // to the service.
        _productHost = new ProductIpcServer(session);

        _productHost.OnUpdatesFound = OnUpdatesFound;
        _productHost.OnUpdatesDownloaded = OnUpdatesDownloaded;
        _productHost.OnNoUpdatesFound = OnNoUpdatesFound;
        _productHost.OnAppShutdownRequired = OnAppShutdownRequired;
        _productHost.OnSystemRebootRequired = OnSystemRebootRequired;
        _productHost.OnUpdatesInstalled = OnUpdatesInstalled;
        _productHost.OnUpdatesFailedToInstall = OnUpdatesFailed;

        await GetServiceCapabilities();
    }

    /// <summary>
    /// Builds a message from the version, the exit code and its reason, then sends it to Bugsnag as
    /// a warning and logs it. For version "1.2.3" and exit code 3010 it reads "Failed to install
    /// version - 1.2.3, returned with exit code: 3010 (Need restart)". Reporting succeeds even
    /// though the install failed.
    /// </summary>
    private Task<RpcResult> OnUpdatesFailed(UpdateInstallResultMessage updateInstallResult)
    {
        try
        {
            var message = "Failed to install version - " + updateInstallResult.Version + ", " + $"returned with exit code: {updateInstallResult.ExitCode} " +
                "(" + GetSetupExitReason(updateInstallResult.ExitCode) + ")";
            _bugsnagErrorLogger.Warning(
                new UpdateFailureException(message));
            _logger.Error(message);
            return Task.FromResult(RpcResult.Success());
        }
        catch (UpdateServiceNotSetException ex)
        {
            _logger.Error("UpdateService is not set", ex);
            return Task.FromResult(RpcResult.Failure(ErrorCode.RpcCallError, ex.Message));
        }
        catch (Exception ex)
        {
            _logger.Error("Error while calling AppUpdatesFound", ex);
            return Task.FromResult(RpcResult.Failure(ErrorCode.Unknown, ex.Message));
        }
    }

    /// <summary>
    /// Maps a setup exit code to a label for the failure message. Codes not listed, such as 0 or 1,
    /// give "Other error".
    /// </summary>
    private string GetSetupExitReason(int exitCode) =>
        exitCode switch
        {
            -2 => "Unknown error",
            -5 => "Update cancelled",
            -4 => "Updater already running",
            -3 => "File signature verification error",
            -1 => "Terminated",
            4 => "Fatal error",
            5 => "Setup cancelled",
            6 => "Process terminated",
            3010 => "Need restart",
            200 => "App shutdown required",
            _ => "Other error",
        };

    /// <summary>
    /// The decision is written into updateInfo.DownloadAction, and the returned RpcResult only says
    /// whether handling worked. If the main app is not running, the update downloads silently. If
    /// force update is enabled, it downloads with a progress dialog. Otherwise the user is asked. A
    /// version string that Version cannot parse throws and is returned as an Unknown failure.
    /// </summary>
    private async Task<RpcResult> OnUpdatesFound(UpdateFoundMessage updateInfo)
    {
        try
        {
            var info = new UpdateInfo(
                new Version(updateInfo.Version),
                updateInfo.Path,
                updateInfo.Title,
                updateInfo.Description);

            // Checked before the feature toggle, so force update has no effect while the main app
            // is not running.
            var isMainAppRunning = _mainAppInfoService.IsAppRunning();

            if (!isMainAppRunning)
            {
                updateInfo.DownloadAction = DownloadAction.DownloadSilently;

                return RpcResult.Success();
            }

            if (await _featureToggleService.IsForceUpdateEnabled())
            {
                updateInfo.DownloadAction = DownloadAction.DownloadWithProgressDialog;

                return RpcResult.Success();
            }

            var isApprovedByUser = await _updateMessagingGrpcService.AppUpdatesFound(info);

            // Install and Download both lead to a download with a progress dialog. Cancel
            // means nothing is downloaded. Any other answer falls back to a silent download.
            switch (isApprovedByUser)
            {
                case UpdateAction.Install:
                case UpdateAction.Download:
                    updateInfo.DownloadAction = DownloadAction.DownloadWithProgressDialog;
                    break;
                case UpdateAction.Cancel:
                    updateInfo.DownloadAction = DownloadAction.DoNotDownload;
                    break;
                default:
                    updateInfo.DownloadAction = DownloadAction.DownloadSilently;
                    break;
            }

            return RpcResult.Success();
        }
        catch (UpdateServiceNotSetException ex)
        {
            _logger.Error("UpdateService is not set", ex);
            return RpcResult.Failure(ErrorCode.RpcCallError, ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while calling AppUpdatesFound", ex);
            return RpcResult.Failure(ErrorCode.Unknown, ex.Message);
        }
    }

    /// <summary>
    /// Every downloaded update is marked for silent install; nothing is asked of the user here.
    /// </summary>
    private Task<RpcResult> OnUpdatesDownloaded(UpdateDownloadedMessage updateInfo)
    {
        try
        {
            updateInfo.InstallAction = InstallAction.Silent;
            return RpcResult.Success().AsTask();
        }
        catch (UpdateServiceNotSetException ex)
        {
            _logger.Error("UpdateService is not set", ex);
            return RpcResult.Failure(ErrorCode.RpcCallError, ex.Message).AsTask();
        }
        catch (Exception ex)
        {
            _logger.Error("Error while calling AppUpdatesDownloaded", ex);
            return RpcResult.Failure(ErrorCode.Unknown, ex.Message).AsTask();
        }
    }

    /// <summary>
    /// Forwards the no-update result to the messaging service. An exception becomes a failed
    /// RpcResult instead of reaching the caller.
    /// </summary>
    private async Task<RpcResult> OnNoUpdatesFound()
    {
        try
        {
            await _updateMessagingGrpcService.NoAppUpdatesFound();
            return RpcResult.Success();
        }
        catch (UpdateServiceNotSetException ex)
        {
            _logger.Error("UpdateService is not set", ex);
            return RpcResult.Failure(ErrorCode.RpcCallError, ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while calling NoAppUpdatesFound", ex);
            return RpcResult.Failure(ErrorCode.Unknown, ex.Message);
        }
    }

    /// <summary>
    /// With force update enabled, the force-update UI is moved to the RestartAndUpdate screen and
    /// the built UpdateInfo is not used. Otherwise that info is passed to AppShutdownRequired. A
    /// version that cannot be parsed fails before either branch and returns an Unknown failure.
    /// </summary>
    private async Task<RpcResult> OnAppShutdownRequired(UpdateInstallResultMessage updateInfo)
    {
        try
        {
            var info = new UpdateInfo(
                new Version(updateInfo.Version),
                updateInfo.Path,
                updateInfo.Title,
                updateInfo.Description);

            if (await _featureToggleService.IsForceUpdateEnabled())
            {
                await _forceUpdateGrpcService.NavigateForceUpdateScreen(
                    new ForceUpdateInformation(ForceUpdateScreen.RestartAndUpdate, null));

                return RpcResult.Success();
            }

            await _updateMessagingGrpcService.AppShutdownRequired(info);
            return RpcResult.Success();
        }
        catch (UpdateServiceNotSetException ex)
        {
            _logger.Error("UpdateService is not set", ex);
            return RpcResult.Failure(ErrorCode.RpcCallError, ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while calling AppShutdownRequired", ex);
            return RpcResult.Failure(ErrorCode.Unknown, ex.Message);
        }
    }

    /// <summary>
    /// Shows the RestartDevice force-update screen when force update is enabled. Otherwise it asks
    /// the messaging service to report that a system reboot is required.
    /// </summary>
    private async Task<RpcResult> OnSystemRebootRequired(UpdateInstallResultMessage updateInfo)
    {
        try
        {
            if (await _featureToggleService.IsForceUpdateEnabled())
            {
                await _forceUpdateGrpcService.NavigateForceUpdateScreen(new ForceUpdateInformation(
                    ForceUpdateScreen.RestartDevice,
                    null));

                return RpcResult.Success();
            }

            await _updateMessagingGrpcService.SystemRebootRequired();
            return RpcResult.Success();
        }
        catch (UpdateServiceNotSetException ex)
        {
            _logger.Error("UpdateService is not set", ex);
            return RpcResult.Failure(ErrorCode.RpcCallError, ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while calling SystemRebootRequired", ex);
            return RpcResult.Failure(ErrorCode.Unknown, ex.Message);
        }
    }

    /// <summary>
    /// Shows the RestartApp force-update screen when force update is enabled. Otherwise it reports
    /// the installed update through the messaging service.
    /// </summary>
    private async Task<RpcResult> OnUpdatesInstalled(UpdateInstallResultMessage updateInfo)
    {
        try
        {
            if (await _featureToggleService.IsForceUpdateEnabled())
            {
                await _forceUpdateGrpcService.NavigateForceUpdateScreen(new ForceUpdateInformation(
                    ForceUpdateScreen.RestartApp,
                    null));

                return RpcResult.Success();
            }

            await _updateMessagingGrpcService.AppUpdateInstalled();
            return RpcResult.Success();
        }
        catch (UpdateServiceNotSetException ex)
        {
            _logger.Error("UpdateService is not set", ex);
            return RpcResult.Failure(ErrorCode.RpcCallError, ex.Message);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while calling AppUpdateInstalled", ex);
            return RpcResult.Failure(ErrorCode.Unknown, ex.Message);
        }
    }

    /// <summary>
    /// Bounded by a token that cancels after Constants.TimeoutTime. The capabilities read during
    /// InitializeSession must be present and at least MinimumUpdateServiceVersion. If not, the
    /// service is restarted and a failure is returned without sending any request.
    /// </summary>
    private async Task<Result> RegisterProduct()
    {
        var cts = new CancellationTokenSource(Constants.TimeoutTime);

        try
        {
            if (_serviceCapabilities == null || _serviceCapabilities.Version < Constants.MinimumUpdateServiceVersion)
            {
                await HandleIncompatibleUpdateServiceVersion();

                return Result.Fail("Unsupported DraviRel Update Service version.");
            }

            var request = new ProductRegistrationMessage
            {
                Name = AppName,
                Version = AppVersion.ToString(),
                Channel = _updateChannel.GetEnumMemberValue(),
                FeedUrl = "https://downloads.example/apps/windows/meta/latest/update.xml",
                InstallLocation = Path.GetDirectoryName(ApplicationSettings.ExecutablePath),
                PollInterval = (ulong)Constants.UpdaterDelayBetweenChecks.TotalMinutes,
            };

            var rpcResult = await _updateClient.RegisterProduct(request, cts.Token);

            // ProcessResult throws on SessionExpired, which the catch below turns into Shutdown
            // plus a failed result carrying that error code. Other failures are returned as they
            // are, and CheckAndConnectToService then calls Shutdown.
            return ProcessResult(rpcResult, "RegisterProduct");
        }
        catch (UpdateServiceSessionExpiredException ex)
        {
            Shutdown();
            _logger.Error("Session error, de-initializing update service connection.");
            return Result.Fail(ex.Message, ex.Result.ErrorCode);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while trying to register with Update Service", ex);
            return Result.Fail(ex);
        }
        finally
        {
            cts?.Dispose();
        }
    }

    /// <summary>
    /// Declared async void because it handles the timer's Elapsed event, so every exception must be
    /// caught here. Each thrown error calls Shutdown, which also stops this timer. A non-exception
    /// RPC failure is only logged through ProcessResult and the timer keeps running.
    /// </summary>
    private async void HeartbeatTimer(object sender, ElapsedEventArgs e)
    {
        var cts = new CancellationTokenSource(Constants.TimeoutTime);

        try
        {
            // The client is null after a failed connect or a Shutdown, and a heartbeat without a
            // session is skipped.
            if (_updateClient == null)
            {
                return;
            }

            var message = new SimpleProductRequestMessage
            {
                Name = AppName,
                Version = AppVersion.ToString(),
            };

            var rpcResult = await _updateClient.Heartbeat(message, cts.Token);
            ProcessResult(rpcResult, "Heartbeat");
        }
        catch (UpdateServiceSessionExpiredException)
        {
            Shutdown();
            _logger.Error("Session error, de-initializing update service connection.");
        }
        catch (RpcException rpcEx) when (rpcEx.StatusCode == StatusCode.Unavailable)
        {
            Shutdown();
            _logger.Error("Failed to connect to pipe while sending heartbeat to the Update Service");
        }
        catch (Exception ex)
        {
            Shutdown();
            _logger.Error("Error while sending heartbeat to the Update Service", ex);
        }
        finally
        {
            cts?.Dispose();
        }
    }

    /// <summary>
    /// Returns true only when the connection is in place and the service accepts the check request.
    /// A failed result returns false but keeps the connection. A thrown error, including session
    /// expiry raised by ProcessResult, shuts it down.
    /// </summary>
    private async Task<bool> CheckForUpdates(bool isManual)
    {
        try
        {
            var initializeResult = await CheckAndConnectToService();
            if (!initializeResult.Success)
            {
                return false;
            }

            var request = new CheckForProductUpdatesMessage
            {
                Name = AppName,
                Version = AppVersion.ToString(),
                Channel = _updateChannel.GetEnumMemberValue(),
                IsManual = isManual,
            };

            var result = await _updateClient.CheckForProductUpdates(request);

            var processResult = ProcessResult(result, "CheckForProductUpdates");

            return processResult.Success;
        }
        catch (UpdateServiceSessionExpiredException)
        {
            Shutdown();
            _logger.Error("Session error, de-initializing update service connection.");
        }
        catch (Exception ex)
        {
            Shutdown();
            _logger.Error("Error while checking for updates with the Update Service", ex);
        }

        return false;
    }

    /// <summary>
    /// Searches once for a pipe. If none is found, it asks the controller to start the update
    /// service, waits Constants.ShortTimeoutTime and searches once more. It returns null when the
    /// second search finds nothing or starting the service throws.
    /// </summary>
    private async Task<string> TryFindPipeToConnect()
    {
        _pipeChannel = NamedPipeHelper.FindPipeToConnect(UpdaterProcessNames);
        if (_pipeChannel != null)
        {
            return _pipeChannel;
        }

        // Try forcing the Windows Service to start
        try
        {
            await _updateServiceController.ControlUpdateService(UpdateServiceAction.Start);
            await Task.Delay(Constants.ShortTimeoutTime);

            return NamedPipeHelper.FindPipeToConnect(UpdaterProcessNames);
        }
        catch (Exception ex)
        {
            _logger.Error("Error while locating Update Service's pipe.", ex);

            return null;
        }
    }

    /// <summary>
    /// Returns Ok at once while a client exists. Otherwise it runs InitializeSession then
    /// RegisterProduct, and shuts down if registration fails so the half-built connection is not
    /// reused. Exceptions show the user an error message and become failed results, so callers only
    /// need to check Success.
    /// </summary>
    private async Task<Result> CheckAndConnectToService()
    {
        try
        {
            if (_updateClient != null)
            {
                return Result.Ok();
            }

            await InitializeSession();

            var registerResult = await RegisterProduct();
            if (!registerResult.Success)
            {
                Shutdown();
            }

            return registerResult;
        }
        catch (ArgumentNullException ex)
        {
            ShowErrorConnectingMessage();
            _logger?.Error("Error while trying to connect to update service.", ex);
            return Result.Fail("Unable to initialize communication with the Update Service.");
        }
        catch (Exception ex)
        {
            ShowErrorConnectingMessage();
            _logger?.Error("Error while trying to connect to update service.", ex);
            return Result.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Shuts the connection down before restarting the service, so the next connect builds a new
    /// session and reads the capabilities again. The logged actual version is empty when no
    /// capabilities were received.
    /// </summary>
    private async Task HandleIncompatibleUpdateServiceVersion()
    {
        Shutdown();

        _logger.Error(
            $"Unsupported DraviRel Update Service version: expected {Constants.MinimumUpdateServiceVersion}, actually running {_serviceCapabilities?.Version}.");

        await _updateServiceController.ControlUpdateService(UpdateServiceAction.Restart);
    }

    private void ShowErrorConnectingMessage()
    {
        _messageService.ShowErrorMessage(Strings.ErrorConnectingToUpdateServiceText);
    }

    /// <summary>
    /// Any unsuccessful result clears the stored capabilities, so a stale value from an earlier
    /// session is never kept.
    /// </summary>
    private async Task GetServiceCapabilities()
    {
        var result = await _updateClient.GetServiceCapabilities();

        if (!result.IsSuccess)
        {
            _serviceCapabilities = null;
            return;
        }

        _serviceCapabilities = result.Message;
    }

    /// <summary>
    /// Converts an RPC result into a Result and logs failures at Info level, naming the call when
    /// rpcCall is not blank. SessionExpired is thrown as UpdateServiceSessionExpiredException
    /// instead of returned, so callers must catch it and call Shutdown.
    /// </summary>
    private Result ProcessResult(RpcResult rpcResult, string rpcCall = null)
    {
        if (rpcResult.IsSuccess)
        {
            return Result.Ok();
        }

        _logger?.Info(string.IsNullOrWhiteSpace(rpcCall)
            ? $"RPC call returned the following error: {rpcResult.ErrorCode}{Environment.NewLine}{rpcResult.ErrorDetails}"
            : $"RPC call to {rpcCall} returned the following error: {rpcResult.ErrorCode}{Environment.NewLine}{rpcResult.ErrorDetails}");

        if (rpcResult.ErrorCode == ErrorCode.SessionExpired)
        {
            throw new UpdateServiceSessionExpiredException(rpcResult);
        }

        return Result.Fail(rpcResult.ErrorDetails, rpcResult.ErrorCode);
    }
}
