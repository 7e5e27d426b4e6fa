/*
 * Fronts the update service client for the tray and for gRPC callers, supplying the update channel
 * from the settings and turning each client failure into a logged error. Initialize,
 * CheckForUpdates and GetLatestRelease also show the user a connection error message, while
 * Shutdown only logs. None of the methods rethrows, so callers learn of a failure only through the
 * returned value, where there is one.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.Data.Update.Interfaces;
using EvriLix.Data.Update.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.SysTray.Services.Update.Clients;
using EvriLix.SystemBase.Utils;
using EvriLix.Core.Settings;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Enums;

namespace EvriLix.SysTray.Services.Update
{
    [AppScope(Scope.Singleton)]
    public class UpdateServiceManager : IUpdateServiceManager, IUpdateTrayService, IGrpcService<IUpdateTrayService>
    {
        private readonly IMelranexLogger _logger;
        private readonly MelranexUpdateServiceClient _melranexUpdateServiceClient;
        private readonly IErrorMessageService _messageService;

        /// <summary>
        /// Read from SettingsManager on every access, so a channel change applies to the next call.
        /// </summary>
        public UpdateChannel UpdateChannel => SettingsManager.GetUpdateChannel();

        public UpdateServiceManager(MelranexUpdateServiceClient melranexUpdateServiceClient, IErrorMessageService messageService, IMelranexLogger logger)
        {
            _melranexUpdateServiceClient = melranexUpdateServiceClient;
            _messageService = messageService;
            _logger = logger;
        }

        public async Task Initialize()
        {
            try
            {
                // Errors are swallowed after the message and log, so the returned task completes
                // normally.
                await _melranexUpdateServiceClient.Initialize(UpdateChannel);
            }
            catch (Exception e)
            {
                ShowErrorConnectingMessage();
                _logger?.Error("Error while initializing update service.", e);
            }
        }

        public async Task Shutdown()
        {
            try
            {
                // Melranex.Communication.UpdateService.Client.Shutdown() is Blocking call so moved it to separate Thread
                await Task.Run(_melranexUpdateServiceClient.Shutdown);
            }
            catch (Exception e)
            {
                _logger?.Error("Error while shutting down update service.", e);
            }
        }

        public async Task<Result> CheckForUpdates(CheckForUpdatesArgs arguments)
        {
            try
            {
                var updateErrorType = await _melranexUpdateServiceClient.CheckForUpdates(UpdateChannel, arguments.IsManualCheck);
                return Result.Create(updateErrorType);
            }
            catch (Exception e)
            {
                ShowErrorConnectingMessage();
                _logger?.Error("Error while checking for updates.", e);
            }

            // Reached only after an exception, when the user has already seen the connection
            // message.
            return Result.Fail("");
        }

        public async Task<ReleaseInfo> GetLatestRelease(UpdateChannel channel)
        {
            try
            {
                // This call uses the channel passed in, not the UpdateChannel property.
                return await _melranexUpdateServiceClient.GetLatestRelease(channel);
            }
            catch (Exception e)
            {
                ShowErrorConnectingMessage();
                _logger?.Error("Error while getting latest release.", e);
            }

            // Null means the request failed; callers must check for it.
            return null;
        }

        private void ShowErrorConnectingMessage()
        {
            _messageService.ShowErrorMessage(Strings.ErrorConnectingToUpdateServiceText);
        }
    }
}
