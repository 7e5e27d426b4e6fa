/*
 * Connects the application to a separately running update service over a named pipe, registers the
 * product with it and passes the service's callbacks on to an IUpdaterService. Initialize first
 * tears down any earlier connection, then CheckAndConnectToService finds the service's pipe
 * (starting the service elevated if no pipe is found), opens a session, hosts a callback server,
 * reads the service capabilities and registers the product. A failed registration shuts the
 * connection down again. After a successful connect, a delayed one-off update check runs in the
 * background and a ten-minute timer sends heartbeats. A non-null _updateClient is the shared
 * marker of a live connection, and error paths call Shutdown to clear it so the next call
 * reconnects from scratch.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Melranex.Communication.UpdateService.Utils;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.UpdaterService.Exceptions;
using EvriLix.SystemBase.Utils;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace EvriLix.Services.UpdaterService
{
    [AppScope(Scope.Singleton, false, AppUsing.CurrentUser)]
    public class MelranexUpdateServiceClient
    {
        /// <summary>
        /// Process names accepted as the update service when checking who serves a pipe, compared
        /// case-insensitively against the executable's file name without extension or against the
        /// process name.
        /// </summary>
        private static readonly string[] UpdaterProcessNames = { "UpdaterWindowsService", "MelranexUpdateService" };

        private readonly EvriLix.Application.Abstract.IMessageDialogService _messageDialogService;
        
        /// <summary>
        /// Client for calls into the service; null means not connected, which is how
        /// CheckAndConnectToService, HeartbeatTimer and InitialUpdateCheck decide whether to act.
        /// </summary>
        private Melranex.Communication.UpdateService.Service.UpdateServiceIpcClient _updateClient;
        /// <summary>
        /// Callback server created with the session token in InitializeSession; Shutdown disposes
        /// it.
        /// </summary>
        private Melranex.Communication.UpdateService.Product.ProductIpcServer _productHost;
        private string _pipeChannel;

        /// <summary>
        /// Filled by GetServiceCapabilities; null when that call failed, which RegisterProduct
        /// treats the same as a version that is too old.
        /// </summary>
        private Melranex.Communication.UpdateService.Data.Json.ServiceCapabilitiesMessage _serviceCapabilities;

        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        private System.Timers.Timer _timer;
        /// <summary>
        /// Set only after the first automatic check has run, so a later Initialize does not
        /// schedule another one.
        /// </summary>
        private bool _updateCheckedOnce;

        /// <summary>
        /// Receives the forwarded callbacks and supplies the update channel; when null, callbacks
        /// are still answered with success and the channel is sent as null.
        /// </summary>
        public IUpdaterService UpdaterService { get; set; }

        public MelranexUpdateServiceClient(EvriLix.Application.Abstract.IMessageDialogService messageDialogService)
        {
            _messageDialogService = messageDialogService;
            _updateCheckedOnce = false;
        }

        /// <summary>
        /// Returns the connection failure without starting the timer, so no heartbeat runs unless
        /// registration succeeded.
        /// </summary>
        public async Task<Result> Initialize()
        {
            try
            {
                // Shutdown comes first because CheckAndConnectToService skips connecting while
                // _updateClient is set, and because it stops a timer left over from an earlier
                // Initialize.
                Shutdown();

                var result = await CheckAndConnectToService();
                if (!result.Success)
                {
                    return result;
                }

                // Not awaited, so the initial check's delay does not hold up Initialize.
                Task.Run(InitialUpdateCheck);

                // Ten minutes is 600000 ms; this timer repeats by default and raises Elapsed on a
                // thread-pool thread.
                _timer = new System.Timers.Timer { Interval = TimeSpan.FromMinutes(10).TotalMilliseconds };
                _timer.Elapsed += HeartbeatTimer;
                _timer.Start();

                return Result.Ok();
            }
            catch (ArgumentNullException ex)
            {
                ShowErrorConnectingMessage();

                _logger?.Error("Error while initializing MelranexUpdateServiceClient.", ex); 
                return Result.Fail("Unable to initialize communication with the Update Service.");
            }
            catch (Exception ex)
            {
                ShowErrorConnectingMessage();

                _logger?.Error("Error while initializing MelranexUpdateServiceClient.", ex);
                return Result.Fail(ex.Message);
            }
        }

        /// <summary>
        /// Entry point for checks the user asks for, marked manual; the startup check in
        /// InitialUpdateCheck passes false instead.
        /// </summary>
        public Task<bool> CheckForUpdates()
        {
            return CheckForUpdates(true);
        }

        /// <summary>
        /// Clearing _updateClient marks the connection as gone, and stopping the timer ends
        /// heartbeats until the next Initialize. Errors are only logged, so the catch blocks
        /// elsewhere can call this without risk of a new exception.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                _updateClient = null;
                _productHost?.Dispose();

                _timer?.Stop();
                _timer?.Close();
            }
            catch (Exception ex)
            {
                _logger?.Error("Error while shutting down MelranexUpdateServiceClient.", ex);
            }
        }

        /// <summary>
        /// Assigned to the product host in InitializeSession. It forwards the message to
        /// UpdaterService and answers Success, or Failure with ErrorCode.Unknown and the exception
        /// text if the handler throws; the five handlers below follow the same pattern.
        /// </summary>
        public Task<Melranex.Communication.Ipc.Common.RpcResult> OnUpdatesFound(Melranex.Communication.UpdateService.Data.Json.UpdateFoundMessage updateInfo)
        {
            try
            {
                this.UpdaterService?.UpdatesFound(updateInfo);

                return Melranex.Communication.Ipc.Common.RpcResult.Success().AsTask();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while calling UpdatesFound", ex);
                return Melranex.Communication.Ipc.Common.RpcResult.Failure(Melranex.Communication.Ipc.Data.ErrorCode.Unknown, ex.Message).AsTask();
            }
        }

        public Task<Melranex.Communication.Ipc.Common.RpcResult> OnUpdatesDownloaded(Melranex.Communication.UpdateService.Data.Json.UpdateDownloadedMessage updateInfo)
        {
            try
            {
                this.UpdaterService?.UpdatesDownloaded(updateInfo);

                return Melranex.Communication.Ipc.Common.RpcResult.Success().AsTask();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while calling UpdatesDownloaded", ex);
                return Melranex.Communication.Ipc.Common.RpcResult.Failure(Melranex.Communication.Ipc.Data.ErrorCode.Unknown, ex.Message).AsTask();
            }
        }

        public Task<Melranex.Communication.Ipc.Common.RpcResult> OnNoUpdatesFound()
        {
            try
            {
                this.UpdaterService?.NoUpdatesFound();

                return Melranex.Communication.Ipc.Common.RpcResult.Success().AsTask();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while calling NoUpdatesFound", ex);
                return Melranex.Communication.Ipc.Common.RpcResult.Failure(Melranex.Communication.Ipc.Data.ErrorCode.Unknown, ex.Message).AsTask();
            }
        }

        /// <summary>
        /// Same forward-and-acknowledge pattern, passing the install result on to the updater
        /// service.
        /// </summary>
        public Task<Melranex.Communication.Ipc.Common.RpcResult> OnAppShutdownRequired(Melranex.Communication.UpdateService.Data.Json.UpdateInstallResultMessage updateInfo)
        {
            try
            {
                this.UpdaterService?.AppShutdownRequired(updateInfo);

                return Melranex.Communication.Ipc.Common.RpcResult.Success().AsTask();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while calling AppShutdownRequired", ex);
                return Melranex.Communication.Ipc.Common.RpcResult.Failure(Melranex.Communication.Ipc.Data.ErrorCode.Unknown, ex.Message).AsTask();
            }
        }

        /// <summary>
        /// Same pattern with no payload to forward.
        /// </summary>
        public Task<Melranex.Communication.Ipc.Common.RpcResult> OnSystemRebootRequired()
        {
            try
            {
                this.UpdaterService?.SystemRebootRequired();

                return Melranex.Communication.Ipc.Common.RpcResult.Success().AsTask();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while calling SystemRebootRequired", ex);
                return Melranex.Communication.Ipc.Common.RpcResult.Failure(Melranex.Communication.Ipc.Data.ErrorCode.Unknown, ex.Message).AsTask();
            }
        }

        public Task<Melranex.Communication.Ipc.Common.RpcResult> OnUpdatesInstalled(Melranex.Communication.UpdateService.Data.Json.UpdateInstallResultMessage updateInfo)
        {
            try
            {
                this.UpdaterService?.UpdatesInstalled(updateInfo);

                return Melranex.Communication.Ipc.Common.RpcResult.Success().AsTask();
            }
            catch (Exception ex)
            {
                _logger.Error("Error while calling UpdatesInstalled", ex);
                return Melranex.Communication.Ipc.Common.RpcResult.Failure(Melranex.Communication.Ipc.Data.ErrorCode.Unknown, ex.Message).AsTask();
            }
        }

        /// <summary>
        /// The ArgumentNullExceptions thrown here for a missing pipe or session are caught by
        /// CheckAndConnectToService, which shows the connection error dialog and returns a fixed
        /// failure message.
        /// </summary>
        private async Task InitializeSession()
        {
            _pipeChannel = await TryFindPipeToConnect();

            if (_pipeChannel == null)
            {
                throw new ArgumentNullException(nameof(_pipeChannel));
            }

            _updateClient = new Melranex.Communication.UpdateService.Service.UpdateServiceIpcClient(_pipeChannel);

            // Both the session and its token must exist before a product host is built from them;
            // otherwise nothing is hosted.
            var session = await _updateClient.GetSessionAsync();

            if (session == null || session.Token == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            _productHost = new Melranex.Communication.UpdateService.Product.ProductIpcServer(session);

            // Handlers are bound to this instance, so callbacks keep reaching this object until
            // Shutdown disposes the host.
            _productHost.OnUpdatesFound = this.OnUpdatesFound;
            _productHost.OnUpdatesDownloaded = this.OnUpdatesDownloaded;
            _productHost.OnNoUpdatesFound = this.OnNoUpdatesFound;
            _productHost.OnAppShutdownRequired = this.OnAppShutdownRequired;
            _productHost.OnSystemRebootRequired = this.OnSystemRebootRequired;
            _productHost.OnUpdatesInstalled = this.OnUpdatesInstalled;

            // Must finish before RegisterProduct, which reads _serviceCapabilities for the version
            // check.
            await GetServiceCapabilities();
        }

        /// <summary>
        /// The whole registration, including the call to the service, is bounded by
        /// Constants.TimeoutTime through the token source.
        /// </summary>
        private async Task<Result> RegisterProduct()
        {
            var cts = new CancellationTokenSource(Constants.TimeoutTime);
            try
            {
                // A service reporting a version below MinimumUpdateServiceVersion, or none at all,
                // gets no registration: the connection is dropped, the service is restarted and
                // failure is returned.
                if (_serviceCapabilities == null || _serviceCapabilities.Version < Constants.MinimumUpdateServiceVersion)
                {
                    HandleIncompatibleUpdateServiceVersion();
                    return Result.Fail("Unsupported MelranexSec Update Service version.");
                }

                // PollInterval is whole minutes; the ulong cast truncates, so an interval of 90.5
                // minutes is sent as 90.
                var request = new Melranex.Communication.UpdateService.Data.Json.ProductRegistrationMessage
                {
                    Name = MelranexApp.GetAppName(),
                    Version = ApplicationSettings.AssemblyVersion.ToString(),
                    Channel = UpdaterService?.UpdateChannel.ToString(),
                    FeedUrl = "https://downloads.example/apps/windows/meta/EvriLix/latest/update.xml",
                    InstallLocation = Path.GetDirectoryName(ApplicationSettings.ExecutablePath),
                    PollInterval = (ulong)Constants.UpdaterDelayBetweenChecks.TotalMinutes
                };

                var result = await _updateClient.RegisterProduct(request, cts.Token);

                return ProcessResult(result, nameof(RegisterProduct));
            }
            catch (UpdateServiceSessionExpiredException ex)
            {
                // Thrown by ProcessResult for an expired session; clearing the client makes the
                // next CheckForUpdates or Initialize open a new session.
                Shutdown();
                _logger.Warning("Session error, de-initializing update service connection.");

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
        /// Called on each timer tick. Every failure path, an expired session, an unavailable pipe
        /// or any other exception, calls Shutdown, which also stops the timer, so heartbeats only
        /// resume after Initialize.
        /// </summary>
        private async void HeartbeatTimer(object sender, ElapsedEventArgs e)
        {
            // The token source stays alive across the await and is disposed when the handler
            // returns.
            using var cts = new CancellationTokenSource(Constants.TimeoutTime);
            try
            {
                if (this._updateClient == null)
                {
                    return;
                }

                var request = new Melranex.Communication.UpdateService.Data.Json.SimpleProductRequestMessage
                {
                    Name = MelranexApp.GetAppName(),
                    Version = ApplicationSettings.AssemblyVersion.ToString()
                };

                var result = await _updateClient.Heartbeat(request, cts.Token);
                // A plain failure is only logged; only an expired session throws out of
                // ProcessResult into the catch below.
                ProcessResult(result, nameof(_updateClient.Heartbeat));
            }
            catch (UpdateServiceSessionExpiredException)
            {
                this.Shutdown();
                _logger.Warning("Session error, de-initializing update service connection.");
            }
            catch (Grpc.Core.RpcException rpcex) when (rpcex.StatusCode == Grpc.Core.StatusCode.Unavailable)
            {
                // can happen if pipe server process & pipe is no longer available. Client-side must reconnect.
                this.Shutdown();
                _logger.Warning("Failed to connect to pipe while sending heartbeat to the Update Service");
            }
            catch (Exception ex)
            {
                this.Shutdown();
                _logger.Error("Error while sending heartbeat to the Update Service", ex);
            }
        }

        /// <summary>
        /// Connects on demand, so it also works after an earlier Shutdown. True means only that the
        /// service accepted the check request.
        /// </summary>
        private async Task<bool> CheckForUpdates(bool isManual)
        {
            try
            {
                var result = await this.CheckAndConnectToService();
                if (!result.Success)
                {
                    return false;
                }

                var request = new Melranex.Communication.UpdateService.Data.Json.CheckForProductUpdatesMessage
                {
                    Name = MelranexApp.GetAppName(),
                    Version = ApplicationSettings.AssemblyVersion.ToString(),
                    Channel = UpdaterService?.UpdateChannel.ToString(),
                    IsManual = isManual
                };

                var libResult = await _updateClient.CheckForProductUpdates(request);

                return ProcessResult(libResult, nameof(_updateClient.CheckForProductUpdates)).Success;
            }
            catch (UpdateServiceSessionExpiredException)
            {
                this.Shutdown();
                _logger.Warning("Session error, de-initializing update service connection.");
            }
            catch (Exception ex)
            {
                this.Shutdown();
                _logger.Error("Error while checking for updates with the Update Service", ex);
            }

            return false;
        }

        /// <summary>
        /// Waits Constants.UpdaterInitialCheckDelay, then skips the check if the connection was
        /// dropped in the meantime. The flag is set even when the check returned false.
        /// </summary>
        private async Task InitialUpdateCheck()
        {
            if (_updateCheckedOnce)
            {
                return;
            }

            await Task.Delay(Constants.UpdaterInitialCheckDelay);

            if (this._updateClient == null)
            {
                return;
            }

            await CheckForUpdates(false);

            _updateCheckedOnce = true;
        }

        /// <summary>
        /// Lists matching pipes and returns the first whose server process looks like the update
        /// service; pipes whose server process id is reported as 0 are skipped, and null means none
        /// matched.
        /// </summary>
        private static string FindPipeToConnect()
        {
            // In the verbatim pattern each doubled backslash is a regex escape for one literal
            // backslash, so it matches pipes named like MelranexSec\MelranexUpdate\ followed by at
            // least one character.
            foreach (string pipe in Melranex.Communication.Ipc.Utils.PipeTools.GetPipes(@"MelranexSec\\MelranexUpdate\\.+"))
            {
                string processPath;
                string processName;

                int pid = Melranex.Communication.Ipc.Utils.PipeTools.GetNamedPipeServerProcessId(".", pipe);
                if (pid != 0)
                {
                    var process = Process.GetProcessById(pid);

                    bool accessDenied = false;
                    processName = process.ProcessName;
                    processPath = null;
                    try
                    {
                        // Reading MainModule can throw, for example for a process running elevated
                        // or as another user; the name-only check below is then the fallback.
                        processPath = process.MainModule.FileName;
                    }
                    catch (Exception)
                    {
                        accessDenied = true;
                    }

                    // Prefers the file name from the module path, e.g. UpdaterWindowsService.exe
                    // gives UpdaterWindowsService, which matches; if the path check fails or could
                    // not be read, the process name alone decides.
                    if (!accessDenied && UpdaterProcessNames.Any(pn => String.Equals(pn, Path.GetFileNameWithoutExtension(processPath), StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return pipe;
                    }
                    else if (UpdaterProcessNames.Any(pn => String.Equals(pn, processName, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return pipe;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches once; if nothing is found, starts the service, waits Constants.ShortTimeoutTime
        /// and searches once more. Also stores the result in _pipeChannel, which InitializeSession
        /// overwrites with the returned value.
        /// </summary>
        private async Task<string> TryFindPipeToConnect()
        {
            _pipeChannel = FindPipeToConnect();

            if (_pipeChannel != null)
            {
                return _pipeChannel;
            }
            else
            {
                try
                {
                    // The returned bool is ignored; whether the second search finds a pipe decides
                    // the outcome.
                    this.ControlUpdateService(UpdateServiceAction.Start);

                    await Task.Delay(Constants.ShortTimeoutTime);

                    return FindPipeToConnect();
                }
                catch (Exception ex)
                {
                    _logger.Error("Error while locating Update Service's pipe.", ex);
                }
            }

            return null;
        }

        /// <summary>
        /// Runs the launcher assembly's file with an action argument through the shell with the
        /// runas verb, which asks for elevation, then blocks until it exits. True only for exit
        /// code 0; a refused elevation prompt surfaces as an exception from Process.Start to the
        /// caller.
        /// </summary>
        private bool ControlUpdateService(UpdateServiceAction action)
        {
            string servicePath = typeof(MelranexUpdateServiceLauncher.Launcher).Assembly.Location;

            // The launcher is only run if its signature verifies; otherwise nothing is started and
            // false is returned.
            if (!EvriLix.Services.UpdaterService.UpdaterService.VerifySignature(servicePath))
            {
                return false;
            }

            string argument;
            switch (action)
            {
                case UpdateServiceAction.Stop:
                    argument = MelranexUpdateServiceLauncher.Launcher.StopString;
                    break;
                case UpdateServiceAction.Restart:
                    argument = MelranexUpdateServiceLauncher.Launcher.RestartString;
                    break;
                case UpdateServiceAction.Start:
                default:
                    // Start and any unlisted action both use this argument.
                    argument = "--start";
                    break;
            }

            var process = Process.Start(new ProcessStartInfo(servicePath, argument)
            {
                UseShellExecute = true,
                Verb = "runas"
            });

            if (process == null)
            {
                return false;
            }

            // Blocks the calling thread for the launcher's whole run, including inside the async
            // callers before their next await.
            process.WaitForExit();

            return process.ExitCode == 0;
        }

        /// <summary>
        /// Returns Ok at once when already connected; otherwise it builds the session and
        /// registers. Any exception from either step shows the error dialog, so a failed connect
        /// always reaches the user.
        /// </summary>
        private async Task<Result> CheckAndConnectToService()
        {
            try
            {
                if (this._updateClient != null)
                {
                    // already initialized
                    return Result.Ok();
                }

                await InitializeSession();

                var registerResult = await RegisterProduct();
                if (!registerResult.Success)
                {
                    // Drops the fresh session so a later call retries the full connect instead of
                    // reusing a client that is not registered.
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
        /// Disconnects and logs the expected and reported versions before the restart; the restart
        /// waits for the launcher to exit.
        /// </summary>
        private void HandleIncompatibleUpdateServiceVersion()
        {
            this.Shutdown();

            _logger.Error($"Unsupported MelranexSec Update Service version: expected {Constants.MinimumUpdateServiceVersion}, actually running {_serviceCapabilities?.Version}.");

            // NOTE: need to restart update service in case we need to perform an update of it
            this.ControlUpdateService(UpdateServiceAction.Restart);
        }

        /// <summary>
        /// Shows the localized connection error through the injected dialog service.
        /// </summary>
        private void ShowErrorConnectingMessage()
        {
            _messageDialogService.ShowErrorMessage(Strings.ErrorConnectingToUpdateServiceText);
        }

        /// <summary>
        /// Stores the capabilities on success and clears them on failure, so a stale value from an
        /// earlier session never passes the version check.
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
        /// Maps an RPC result to a Result: success becomes Ok. Any error is logged at Info with the
        /// call name when given. SessionExpired is thrown as UpdateServiceSessionExpiredException
        /// so callers can shut down, and other errors become Fail carrying the details and code.
        /// </summary>
        private Result ProcessResult(Melranex.Communication.Ipc.Common.RpcResult rpcResult, string rpcCall = null)
        {
            if (rpcResult.IsSuccess)
            {
                return Result.Ok();
            }

            this._logger?.Info(!string.IsNullOrWhiteSpace(rpcCall)
                ? $"RPC call to {rpcCall} returned the following error: {rpcResult.ErrorCode}{Environment.NewLine}{rpcResult.ErrorDetails}"
                : $"RPC call returned the following error: {rpcResult.ErrorCode}{Environment.NewLine}{rpcResult.ErrorDetails}");

            if (rpcResult.ErrorCode == Melranex.Communication.Ipc.Data.ErrorCode.SessionExpired)
            {
                throw new UpdateServiceSessionExpiredException(rpcResult);
            }

            return Result.Fail(rpcResult.ErrorDetails, rpcResult.ErrorCode);
        }
    }
}
