/*
 * Keeps an IPC session with the update service alive and carries out update checks on it.
 * InitializeSession finds the service pipe and starts the launcher once if the pipe is missing. It
 * then opens a client, gets an RpcSession, builds a ProductHost for the callbacks, registers the
 * product and reads the service capabilities. A timer heartbeat runs for the life of the object:
 * it rebuilds the session whenever the client is null or a heartbeat fails. CheckForUpdates and
 * failed steps call ClearSession, which nulls the client so the next heartbeat reconnects. Disable
 * stops all of this for the rest of the process.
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
using Melranex.Communication.Ipc.Common;
using Melranex.Communication.Ipc.Core;
using Melranex.Communication.UpdateService.Data.Json;
using Melranex.Communication.UpdateService.Service;
using OneOf;
using OneOf.Types;
using R3;

namespace EvriLix.Updater;

internal class UpdaterServiceClient : IUpdaterServiceClient, IDisposable
{
    private readonly IExceptionHandler<UpdaterServiceClient> _exceptionHandler;
    private readonly IUpdaterLauncherCommunicator _launcherCommunicator;
    /// <summary>
    /// Called with each new RpcSession to build the ProductHost that answers that session's
    /// callbacks.
    /// </summary>
    private readonly Func<RpcSession, ProductHost> _productHostFactory;
    private readonly IUpdaterState _updaterState;
    private readonly ILogger<UpdaterServiceClient> _logger;
    private readonly IDisposable _hearbeatSubscription;
    private readonly UpdateChannel _channel;
    
    /// <summary>
    /// A null value here means no session. Heartbeat checks this field to decide between
    /// reconnecting and sending a heartbeat.
    /// </summary>
    private UpdateServiceIpcClient? _updateClient;
    private ProductHost? _productHost;
    /// <summary>
    /// Once set, this is never cleared. InitializeSession and CheckForUpdates return early whenever
    /// it is true.
    /// </summary>
    private volatile bool _disabled;
    // The HandleAsWarning toast for a (re)initialization failure is reported once;
    // repeated heartbeat failures merely log
    private volatile bool _initFailureReported;

    public UpdaterServiceClient(
        IExceptionHandler<UpdaterServiceClient> exceptionHandler,
        IUpdaterLauncherCommunicator launcherCommunicator,
        Func<RpcSession, ProductHost> productHostFactory,
        IRuntimeInformation runtimeInformation,
        IUpdaterState updaterState,
        ILogger<UpdaterServiceClient> logger,
        ITimeProvidersSource timeProvidersSource)
    {
        _launcherCommunicator = launcherCommunicator;
        _productHostFactory = productHostFactory;
        _exceptionHandler = exceptionHandler;
        _updaterState = updaterState;
        _logger = logger;

        // Pick the update channel once per process and keep it for the lifetime of this session.
        // Outside production use the beta channel
        _channel = runtimeInformation.IsProd() ? ChannelRoller.PickChannel() : UpdateChannel.CHANNEL_BETA;
        logger.LogInformation("Rolled out channel: " + _channel.Value);

        // The subscription fires every HeartBeatInterval on the injected time provider and runs
        // Heartbeat for each tick. Disable and Dispose end it.
        _hearbeatSubscription = Observable.Interval(UpdaterConstants.HeartBeatInterval, timeProvidersSource.Default)
            .SelectAwait((_, ct) => Heartbeat(ct))
            .Subscribe();
    }

    public void Disable()
    {
        // The flag is set before the session is cleared, so callers that arrive during teardown
        // already see the client as disabled.
        _disabled = true;

        _logger.LogInformation("Shutting the updater down for the rest of this session.");

        ClearSession();

        // Stop the recurring heartbeat, the session is gone for good
        _hearbeatSubscription.Dispose();
    }

    public async Task InitializeSession()
    {
        if (_disabled)
        {
            _logger.LogInformation("Not connecting to PelmeVik: the updater is off for this session.");
            return;
        }

        _updaterState.SetOperation(UpdaterOperation.Startup);

        try
        {
            OneOf<string, NotFound> pipeNameOrNotFound = ServicePipeHelper.GetUpdaterPipeName();
            // IsT1 means NotFound. The launcher is started and the lookup runs once more. A second
            // NotFound throws, and UpdaterStartSkippedException from StartPelmeVik propagates
            // straight to the catch below.
            if (pipeNameOrNotFound.IsT1)
            {
                // Pipe is not available, attempt to start the Updater again
                _launcherCommunicator.StartPelmeVik();

                pipeNameOrNotFound = ServicePipeHelper.GetUpdaterPipeName();
                if (pipeNameOrNotFound.IsT1)
                {
                    throw new PipeMissingException();
                }
            }

            // The previous session is cleared before the new client is created, which disposes any
            // earlier ProductHost.
            ClearSession();

            _logger.LogInformation("Initializing session with PelmeVik.");

            _updateClient = new UpdateServiceIpcClient(pipeNameOrNotFound.AsT0);
            RpcSession session = await _updateClient.GetSessionAsync();

            _productHost = _productHostFactory.Invoke(session); 

            // Registration must come before the capability query. Either step throws on an RPC
            // error, which sends control to the catch blocks and clears the half-built session.
            await RegisterProduct();
            await GetServiceCapabilities();

            _updaterState.SetSessionInitialized(true);
            // A successful connection resets the flag, so the next failure after a recovery is
            // reported again.
            _initFailureReported = false;
        }
        catch (UpdaterStartSkippedException ex)
        {
            // A skipped start is expected after the first launch attempt. It is only logged and
            // never reported through the exception handler.
            _logger.LogInformation("Not connecting to PelmeVik: {Reason}", ex.Message);
            ClearSession();
            throw;
        }
        catch (Exception ex)
        {
            // The first failure is reported as a warning. Later failures during heartbeat retries
            // are only logged, until a successful initialization clears the flag.
            if (_initFailureReported)
            {
                _logger.LogInformation(ex, "Still could not initialize a session with PelmeVik");
            }
            else
            {
                _initFailureReported = true;
                _exceptionHandler.HandleAsWarning(ex, "Failed initializing/registering to the updater");
            }

            ClearSession();
            throw;
        }
    }

    /// <summary>
    /// This is used where the caller cannot handle an exception, such as the heartbeat. Failures
    /// have already been logged or reported inside InitializeSession.
    /// </summary>
    public async Task InitializeSessionNoThrow()
    {
        try
        {
            await InitializeSession();
        }
        catch (Exception)
        {
            // No-op, exception bubbled up from the initialize session method and
            // is already handled
        }
    }

    private async Task RegisterProduct()
    {
        ProductRegistrationMessageV3 productInfo = new()
        {
            Name = "EvriLixEvolution",
            Channel = (string)_channel,
        };

        using CancellationTokenSource cts = new(UpdaterConstants.RequestTimeOut);
        // The request is cancelled if it takes longer than RequestTimeOut. An unsuccessful result
        // is recorded in the state and thrown as ProductRegistrationException.
        RpcResult result = await _updateClient!.RegisterProductV3(productInfo, cts.Token);

        if (!result.IsSuccess)
        {
            _updaterState.SetLastError(result.ErrorCode.ToString(), result.ErrorDetails);
            throw new ProductRegistrationException(result.ErrorCode, result.ErrorDetails);
        }
    }

    private async Task GetServiceCapabilities()
    {
        // This call passes no cancellation token. An error is recorded and thrown, and on success
        // the service version is stored in the state.
        RpcResult<ServiceCapabilitiesMessage> capabilities = await _updateClient!.GetServiceCapabilities();
        _logger.LogInformation("Update Service capabilities:");

        if (!capabilities.IsSuccess)
        {
            _updaterState.SetLastError(capabilities.ErrorCode.ToString(), capabilities.ErrorDetails);
            throw new UpdaterCapabilitiesException(capabilities.ErrorCode, capabilities.ErrorDetails);
        }

        _updaterState.SetServiceVersion(capabilities.Message!.Version.ToString());
        _logger.LogInformation("Version: {Version}", capabilities.Message.Version);
        _logger.LogInformation("Interactive Update: {InteractiveUpdate}", capabilities.Message.InteractiveUpdate);
        _logger.LogInformation("Background Update: {BackgroundUpdate}", capabilities.Message.BackgroundUpdate);
        _logger.LogInformation("Silent Update: {SilentUpdate}", capabilities.Message.SilentUpdate);
        _logger.LogInformation("Postpone till Reboot: {PostponeTillReboot}", capabilities.Message.PostponeTillReboot);
    }

    public async Task CheckForUpdates()
    {
        if (_disabled)
        {
            _logger.LogInformation("Not checking for updates: the updater is off for this session.");
            return;
        }

        _updaterState.SetOperation(UpdaterOperation.ManualCheck);
        _logger.LogInformation("Checking for product updates.");

        // A failed initialization propagates out of CheckForUpdates, because only
        // InitializeSessionNoThrow swallows errors.
        if (!IsSessionInitialized())
        {
            await InitializeSession();
        }

        CheckForProductUpdatesMessage rpcMessage = new()
        {
            Name = "EvriLixEvolution",
            Version = CoreSettings.Version.ToString(),
            Channel = (string)_channel,
            IsManual = true
        };

        try
        {
            // IsManual is true here, so this request is sent as a user-initiated check rather than
            // a background one.
            RpcResult result = await _updateClient!.CheckForProductUpdates(rpcMessage);

            if (!result.IsSuccess)
            {
                _updaterState.SetLastError(result.ErrorCode.ToString(), result.ErrorDetails);
                throw new UpdateCheckException(result.ErrorCode, result.ErrorDetails);
            }

            _logger.LogInformation("Check for updates was successful.");
        }
        catch (Exception)
        {
            // Any failure, whether an RPC error or an exception, drops the session. The next
            // heartbeat sees a null client and reconnects.
            ClearSession();

            throw;
        }
    }

    private async ValueTask Heartbeat(CancellationToken ct)
    {
        _updaterState.SetOperation(UpdaterOperation.Heartbeat);
        using CancellationTokenSource cts = new(UpdaterConstants.RequestTimeOut);

        // With no client, the tick only tries to reconnect. The heartbeat itself is sent on a
        // later tick.
        if (_updateClient == null)
        {
            await InitializeSessionNoThrow().ConfigureAwait(false);
            return;
        }

        SimpleProductRequestMessage productInfo = new()
        {
            Name = "EvriLixEvolution",
            Version = CoreSettings.Version.ToString()
        };

        try
        {
            // A successful heartbeat leaves the session alone. An unsuccessful result is recorded
            // and treated as a lost session.
            RpcResult result = await _updateClient.Heartbeat(productInfo, cts.Token);

            if (result.IsSuccess)
            {
                return;
            }

            _updaterState.SetLastError(result.ErrorCode.ToString(), result.ErrorDetails);
            // Failed heartbeat operations suggests the session has been lost
            _logger.LogWarning("Updater heartbeat operation failed. Error code - {ErrorCode}, details - {ErrorDetails}. Reinitializing session.",
                result.ErrorCode,
                result.ErrorDetails);
            
            await InitializeSessionNoThrow();
        }
        catch (Exception ex)
        {
            // An exception is reported as a warning on every tick where it happens, unlike init
            // failures. A reconnect is then attempted.
            _exceptionHandler.HandleAsWarning(ex, "Failed updater hearbeat operation");
            await InitializeSessionNoThrow();
        }
    }

    private bool IsSessionInitialized()
    {
        // Both the client and the host must be present. ClearSession nulls both of them.
        return _productHost != null && _updateClient != null;
    }

    private void ClearSession()
    {
        _updaterState.SetSessionInitialized(false);
        // The client reference is dropped here, and that is the state Heartbeat and
        // IsSessionInitialized check.
        _updateClient = null;

        _productHost?.Dispose();
        _productHost = null;
    }

    public void Dispose()
    {
        // Disposes the current host and stops the heartbeat timer.
        _productHost?.Dispose();
        _hearbeatSubscription?.Dispose();
    }
}
