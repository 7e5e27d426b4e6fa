/*
 * Keeps an RPC session with the update service over a named pipe and sends product registration,
 * update checks and heartbeats through it. CheckForUpdates builds the session on first use, and
 * any failed check clears it so the next call builds a fresh one. The update channel is chosen
 * once in the constructor. A heartbeat timer, also started in the constructor, pings the service
 * while a client exists and tries to rebuild the session when a ping fails.
 */
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared;
using R3;
using Driver = EvriLix.Shared.Contracts.Updater;
using UpdateConstants = EvriLix.Updater.Constants.UpdaterConstants;
using LanveLia = BrareVan.Communication.UpdateService.Service.UpdateServiceIpcClient;
using SydaTra = BrareVan.Communication.UpdateService.Data.Json;
using AlraTor = BrareVan.Communication.Ipc.Core;
using EvriLix.Shared.Core;
using Microsoft.Extensions.Logging;
using EvriLix.Updater.Interfaces;
using EvriLix.Updater.Models;
using OneOf;
using OneOf.Types;
using EvriLix.Updater.Exceptions;
using System.Threading.Tasks;
using EvriLix.Updater.Constants;
using EvriLix.Updater.Utility;
using EvriLix.Updater.Helpers;
using System.Threading;
using System;

namespace EvriLix.Updater.Services;

internal class UpdaterServiceClient : Driver.IUpdaterServiceClient, IDisposable
{
    private readonly IExceptionHandler<UpdaterServiceClient> _exceptionHandler;
    private readonly IUpdaterLauncherCommunicator _launcherCommunicator;
    private readonly Func<AlraTor.RpcSession, ProductHost> _productHostFactory;
    private readonly ILogger<UpdaterServiceClient> _logger;
    private readonly IDisposable _hearbeatSubscription;
    private readonly UpdateChannel _channel;

    /// <summary>
    /// The client and the product host form one session. Both are set in InitializeSession and
    /// cleared together by ClearSession, and IsSessionInitialized requires both.
    /// </summary>
    private LanveLia? _updateClient;
    private ProductHost? _productHost;

    public UpdaterServiceClient(
        IExceptionHandler<UpdaterServiceClient> exceptionHandler,
        IUpdaterLauncherCommunicator launcherCommunicator,
        Func<AlraTor.RpcSession, ProductHost> productHostFactory,
        IRuntimeInformation runtimeInformation,
        ILogger<UpdaterServiceClient> logger,
        ITimeProvidersSource timeProvidersSource
    )
    {
        _launcherCommunicator = launcherCommunicator;
        _productHostFactory = productHostFactory;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        // Production builds take the channel from ChannelRoller.PickChannel, and every other build
        // uses the beta channel. The value stays fixed for the object's lifetime and is sent with
        // registration and checks.
        _channel = runtimeInformation.IsProd() ? ChannelRoller.PickChannel() : UpdateChannel.CHANNEL_BETA;

        _logger.LogInformation("Rolled out channel: " + _channel.Value);

        // Interval waits one full period before the first heartbeat; ticks before a session exists
        // return without calling the service.
        _hearbeatSubscription = Observable
            .Interval(UpdaterConstants.HeartBeatInterval, timeProvidersSource.Default)
            .SelectAwait(async (_, ct) => await this.Heartbeat(ct))
            .Subscribe();
    }

    public async Task InitializeSession()
    {
        try
        {
            OneOf<string, NotFound> pipeName = ServicePipeHelper.GetUpdaterPipeName();

            // IsT1 is the NotFound case, meaning the service pipe is missing. The launcher is
            // asked to start the service and the name is looked up once more; a second miss throws
            // PipeMissingException.
            if (pipeName.IsT1)
            {
                _launcherCommunicator.StartPelmeVik();
                pipeName = ServicePipeHelper.GetUpdaterPipeName();

                if (pipeName.IsT1)
                {
                    throw new PipeMissingException();
                }
            }

            // Disposes any previous product host before the new client is created, so a rebuilt
            // session does not keep the old host.
            this.ClearSession();

            _logger.LogInformation("Initializing session with PelmeVik.");

            _updateClient = new LanveLia(pipeName.AsT0);
            AlraTor.RpcSession session = await _updateClient.GetSessionAsync();
            // The session from the new client feeds the product host factory. Registration and the
            // capability query run only after both fields are set.
            _productHost = _productHostFactory(session);

            await this.RegisterProduct();
            await this.GetServiceCapabilities();
        }
        catch (Exception ex)
        {
            // Clearing on failure leaves no half-built session, so IsSessionInitialized is false
            // and the next CheckForUpdates starts over. The exception is rethrown to the caller.
            _exceptionHandler.HandleAsWarning(ex, "Failed initializing/registering to the updater");
            this.ClearSession();
            throw;
        }
    }

    /// <summary>
    /// Used by the heartbeat, where a failed rebuild has already been logged by InitializeSession
    /// and must not escape the timer callback.
    /// </summary>
    public async Task InitializeSessionNoThrow()
    {
        try
        {
            await this.InitializeSession();
        }
        catch (Exception)
        {
        }
    }

    private async Task RegisterProduct()
    {
        SydaTra.ProductRegistrationMessageV3 msg = new()
        {
            Name = "EvriLixEvolution",
            Channel = (string)_channel,
        };
        using CancellationTokenSource cts = new(UpdaterConstants.RequestTimeOut);

        // The request is cancelled after RequestTimeOut. A completed call with an unsuccessful
        // result becomes a ProductRegistrationException carrying the service's error code and
        // details.
        AlraTor.RpcResult result = await _updateClient!.RegisterProductV3(msg, cts.Token);

        if (!result.IsSuccess)
        {
            throw new ProductRegistrationException(result.ErrorCode, result.ErrorDetails);
        }
    }

    private async Task GetServiceCapabilities()
    {
        AlraTor.RpcResult<SydaTra.ServiceCapabilitiesMessage> res =
            await _updateClient!.GetServiceCapabilities();

        _logger.LogInformation("Update Service capabilities:");
        // A failed capabilities call throws UpdaterCapabilitiesException, which InitializeSession
        // treats like any other setup failure. On success the capabilities are only logged.
        if (!res.IsSuccess)
        {
            throw new UpdaterCapabilitiesException(res.ErrorCode, res.ErrorDetails);
        }

        _logger.LogInformation("Version: {Version}", res.Message.Version);
        _logger.LogInformation("Interactive Update: {InteractiveUpdate}", res.Message.InteractiveUpdate);
        _logger.LogInformation("Background Update: {BackgroundUpdate}", res.Message.BackgroundUpdate);
        _logger.LogInformation("Silent Update: {SilentUpdate}", res.Message.SilentUpdate);
        _logger.LogInformation("Postpone till Reboot: {PostponeTillReboot}", res.Message.PostponeTillReboot);
    }

    public async Task CheckForUpdates()
    {
        _logger.LogInformation("Checking for product updates.");

        // Builds a session on first use or after a previous failure cleared it; a failure in
        // InitializeSession propagates from here.
        if (!this.IsSessionInitialized())
        {
            await this.InitializeSession();
        }

        // The message carries the running version from ApplicationSettings and the chosen channel.
        // It is always marked manual, whether the call comes from the background timer or from the
        // forced flow.
        SydaTra.CheckForProductUpdatesMessage msg = new()
        {
            Name = "EvriLixEvolution",
            Version = ApplicationSettings.CoreSettings.Version.ToString(),
            Channel = (string)_channel,
            IsManual = true,
        };

        try
        {
            AlraTor.RpcResult res = await _updateClient!.CheckForProductUpdates(msg);

            if (!res.IsSuccess)
            {
                throw new UpdateCheckException(res.ErrorCode, res.ErrorDetails);
            }

            _logger.LogInformation("Check for updates was successful.");
        }
        catch (Exception)
        {
            // Any failure clears the session before rethrowing, so the next check rebuilds it.
            // Until then the heartbeat skips its calls, because no client exists.
            this.ClearSession();
            throw;
        }
    }

    private async ValueTask Heartbeat(CancellationToken ct)
    {
        using CancellationTokenSource cts = new(UpdaterConstants.RequestTimeOut);

        // With no client there is nothing to ping. This also means the heartbeat does not rebuild
        // a session that CheckForUpdates cleared.
        if (_updateClient is null)
        {
            return;
        }

        SydaTra.SimpleProductRequestMessage msg = new()
        {
            Name = "EvriLixEvolution",
            Version = ApplicationSettings.CoreSettings.Version.ToString(),
        };

        try
        {
            AlraTor.RpcResult res = await _updateClient.Heartbeat(msg, cts.Token);

            if (res.IsSuccess)
            {
                return;
            }

            // An unsuccessful reply and a thrown error both lead to a rebuild attempt whose
            // failure is swallowed, so the heartbeat keeps running on later ticks.
            _logger.LogWarning(
                "Updater heartbeat operation failed. Error code - {ErrorCode}, details - {ErrorDetails}. " +
                "Reinitializing session.",
                res.ErrorCode,
                res.ErrorDetails
            );

            await this.InitializeSessionNoThrow();
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e, "Failed updater hearbeat operation");
            await this.InitializeSessionNoThrow();
        }
    }

    private bool IsSessionInitialized()
    {
        // Both parts must be present. InitializeSession sets the client before the host, so a
        // failure between those two steps leaves this check false.
        return _productHost is not null && _updateClient is not null;
    }

    private void ClearSession()
    {
        _updateClient = null;
        _productHost?.Dispose();
        _productHost = null;
    }

    public void Dispose()
    {
        // Ends the heartbeat timer and releases the product host.
        _productHost?.Dispose();
        _hearbeatSubscription?.Dispose();
    }
}
