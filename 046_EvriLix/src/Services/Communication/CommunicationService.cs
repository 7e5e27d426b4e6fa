/*
 * Bridges the main app and the systray process over a pair of named IPC channels. Outgoing
 * requests are wrapped in a ProxyMessage tagged with a SystrayMessageTypeEnum and sent through the
 * inherited SendClientMessageWithResponse, which returns typed Result values. Incoming calls
 * arrive in OnHostInvoked, which dispatches on AppMessageTypeEnum to raise this class's events,
 * publish UI messages on the event aggregator, or forward to the dialog, clipboard, file-system
 * and user services. Calls that complete reply with a JSON string, either a BooleanResponse or an
 * empty JsonResponse. ICloudApp's Initialize and Shutdown delegate to the inherited lifecycle
 * methods.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Organization;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using WindowCloseRequestedMessage = EvriLix.Data.Client.Messages.WindowCloseRequestedMessage;

namespace EvriLix.Services.Communication
{
    /// <summary>
    /// Class handling Systray Communication service events.
    /// </summary>
    [AppScope(Scope.Shared, true)]
    public class CommunicationService : CommunicationServiceBase, ICloudApp
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly CurrentUser _currentUser;
        private readonly IFileClipboardService _fileClipboardService;
        private readonly IErrorMessageService _errorMessageService;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly ILockerDialogService _lockerDialogService;

        /// <summary>
        /// Occurs when [list of statuses updated].
        /// </summary>
        public event EventHandler<(Guid LockerId, ICloudSyncResult Directories)> UpdateSyncStatus;

        /// <summary>
        /// Raised with true while the systray reports that sync is running and false otherwise; see
        /// OnHostInvoked for how unparsable content maps to false.
        /// </summary>
        public event EventHandler<bool> UpdateAggregatedSyncStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationService"/> class.
        /// </summary>
        /// <param name="eventAggregator">Manages events between viewModels.</param>
        /// <param name="currentUser">Current user</param>
        /// <param name="fileClipboardService">File clipboard service.</param>
        /// <param name="errorMessageService">Error message service.</param>
        /// <param name="fileSystemManager">File system manager.</param>
        /// <param name="lockerDialogService">Locker dialog service</param>
        public CommunicationService(
            IEventAggregator eventAggregator,
            CurrentUser currentUser,
            IFileClipboardService fileClipboardService,
            IErrorMessageService errorMessageService,
            IFileSystemManager fileSystemManager,
            ILockerDialogService lockerDialogService
        )
        {
            _fileSystemManager = fileSystemManager;
            _eventAggregator = eventAggregator;
            _currentUser = currentUser;
            _fileClipboardService = fileClipboardService;
            _errorMessageService = errorMessageService;
            // CloseAppRequested is not declared here, so this hooks the inherited event to the
            // handler that shows an initialization-failure error and then closes the window.
            CloseAppRequested += OnCloseAppRequested;
            _lockerDialogService = lockerDialogService;
        }

        /// <summary>
        /// The host name is the channel served by OnHostInvoked, and the client name is the
        /// endpoint the Send methods target.
        /// </summary>
        protected override string HostChannelName => "EvriLix-app-communication-channel";

        protected override string ClientChannelName => "EvriLix-systray-communication-channel";

        protected override bool IsSingleCallSession => false;
        
        /// <summary>
        /// Updates the statuses.
        /// </summary>
        /// <param name="lockerId">Locker id</param>
        /// <param name="statuses">The list of files and folders</param>
        public void UpdateStatuses(Guid lockerId, ICloudSyncResult statuses)
        {
            // Raises UpdateSyncStatus synchronously on the caller's thread; with no subscribers
            // the null-conditional makes this a no-op.
            UpdateSyncStatus?.Invoke(this, (lockerId, statuses));
        }

        /// <summary>
        /// Gets the organization info
        /// </summary>
        /// <returns>Organization JSON message</returns>
        public async Task<OrganizationInfo> GetOrganizationInfo()
        {
            // A null result or a null Value yields null instead of throwing, unlike the other
            // requests, which hand the whole Result back to the caller.
            var result =
                await SendClientMessageWithResponse<OrganizationInfoResponse>(
                    new ProxyMessage(SystrayMessageTypeEnum.GetOrganizationInfo));
            return result?.Value?.ResponseValue;
        }

        /// <summary>
        /// Gets the guids of the container.
        /// </summary>
        public async Task<Result<ContainerGuidsResponse>> GetContainerGuids()
        {
            return await SendClientMessageWithResponse<ContainerGuidsResponse>(
                new ProxyMessage(SystrayMessageTypeEnum.GetContainerGuids));
        }

        /// <summary>
        /// Packs the locker, target guid and overwrite flag into one LockerConfigRestoreRequest and
        /// returns the systray's LockerCreateResult wrapped in a Result.
        /// </summary>
        public async Task<Result<LockerCreateResult>> RestoreLockerConfig(Locker locker, Guid guid, bool overwrite)
        {
            return await SendClientMessageWithResponse<LockerCreateResult>(
                new ProxyMessage(SystrayMessageTypeEnum.RestoreLockerConfig,
                    new LockerConfigRestoreRequest(locker, guid, overwrite)));
        }

        /// <summary>
        /// Goes through SendClientMessage, so this returns without waiting, and no reply or error
        /// reaches the caller.
        /// </summary>
        public void ConvertLocker(Locker lockerToConvert, string destination)
        {
            SendClientMessage(SystrayMessageTypeEnum.ConvertLocker,
                new ConvertLockerRequest(lockerToConvert, destination));
        }

        /// <summary>
        /// Removes the from the recent list.
        /// </summary>
        /// <param name="locker">The locker.</param>
        public async Task<Result> RemoveFromRecents(Locker locker)
        {
            // Only success or failure is kept, because the JsonResponse payload is returned as a
            // plain Result.
            return await SendClientMessageWithResponse<JsonResponse>(new ProxyMessage(SystrayMessageTypeEnum.RemoveFromRecents,
                new LockerRequest(locker)));
        }

        public async Task<Result<VersionResponse>> GetSystrayVersion()
        {
            // The cast selects the string-content ProxyMessage overload, since a bare null could
            // match more than one constructor.
            return await SendClientMessageWithResponse<VersionResponse>(new ProxyMessage(SystrayMessageTypeEnum.GetSystrayVersion, (string)null));
        }

        public async Task<Result<TryLoadLockerResult>> TryLoadLocker(string path)
        {
            return await SendClientMessageWithResponse<TryLoadLockerResult>(new ProxyMessage(SystrayMessageTypeEnum.TryLoadLocker, path));
        }

        /// <summary>
        /// Differs from TryLoadLocker only in the message type sent.
        /// </summary>
        public async Task<Result<TryLoadLockerResult>> TryLoadLockerUnsafe(string path)
        {
            return await SendClientMessageWithResponse<TryLoadLockerResult>(
                new ProxyMessage(SystrayMessageTypeEnum.TryLoadLockerUnsafe, path));
        }

        /// <summary>
        /// Handles messages from systray IPC session.
        /// </summary>
        /// <param name="message">Message received</param>
        protected override async Task<string> OnHostInvoked(ProxyMessage message)
        {
            // Types with no case fall through to the empty JsonResponse at the end, as do all
            // cases that break.
            switch ((AppMessageTypeEnum)message.MessageType)
            {
                case AppMessageTypeEnum.CloseTheApp:
                    CloseTheApp(true);
                    break;
                case AppMessageTypeEnum.UpdateAggregatedSyncStatus:
                    // TryParse's return value is ignored, so missing or unparsable content leaves
                    // isSyncRunning false; the event is then raised through TaskRunner rather than
                    // invoked inline.
                    bool.TryParse(message.Content, out var isSyncRunning);
                    TaskRunner.Run(AggregatedSyncStatusChanged, isSyncRunning, CancellationToken.None);
                    break;
                case AppMessageTypeEnum.UpdateSyncStatus:
                    // Content carries a LockerStatusesRequest as JSON, which is unpacked into the
                    // tuple passed to UpdateSyncStatus.
                    var request = JsonConvert.DeserializeObject<LockerStatusesRequest>(message.Content);
                    GetLockerStatuses(request);
                    break;
                case AppMessageTypeEnum.HasItemsFromLocker:
                    // Returns early with a BooleanResponse so the systray gets the clipboard
                    // answer instead of the empty default reply; content is passed through
                    // unchanged.
                    return new BooleanResponse(_fileClipboardService.HasItemsFromLocker(message.Content)).ToJson();
                case AppMessageTypeEnum.OperationFailed:
                    _errorMessageService.ShowErrorMessage(message.Content);
                    break;
                case AppMessageTypeEnum.ConvertLocker:
                    // Content is a JSON boolean that says whether the locker being converted is
                    // shared; see HandleConversionStart.
                    await HandleConversionStart(message);
                    break;
                case AppMessageTypeEnum.ConvertLockerSuccess:
                    await _eventAggregator.PublishOnUIThreadAsync(new BasicToastNotificationMessage(message.Content,
                        ToastNotificationResult.LockerConvertedSuccessfully));
                    break;
                case AppMessageTypeEnum.ConversionProgressUpdate:
                    await UpdateLockerConversionProgressBar(message.Content);
                    break;
                case AppMessageTypeEnum.LockerPostConversion:
                    await _eventAggregator.PublishOnUIThreadAsync(new InitializeConversionProgressBarMessage(100));
                    break;
                case AppMessageTypeEnum.CheckOperationsOnLocker:
                    // Second early-return case: it answers whether the file system manager has any
                    // operation running for the locker identified by the content.
                    return new BooleanResponse(_fileSystemManager.AnyOperationsOnLocker(message.Content)).ToJson();
                case AppMessageTypeEnum.SendUserUpdate:
                    var user = JsonConvert.DeserializeObject<User>(message.Content);
                    _currentUser.OnUserUpdated(user);
                    break;
                case AppMessageTypeEnum.LockerNameSyncError:
                    await _lockerDialogService.ShowLockerNameSyncError(message.Content);
                    break;
            }

            // Default reply for every case that breaks and for unknown types, so the caller still
            // receives a JSON response.
            return new JsonResponse().ToJson();
        }

        private async Task HandleConversionStart(ProxyMessage message)
        {
            // Content is deserialized as a bare JSON boolean, e.g. the text "true" starts a
            // shared-locker conversion.
            var isSharedLocker = JsonConvert.DeserializeObject<bool>(message.Content);
            await _eventAggregator.PublishOnUIThreadAsync(new StartLockerConversionMessage(isSharedLocker));
        }

        /// <summary>
        /// Sends the message to systray app using IPC proxy.
        /// </summary>
        /// <param name="type">Type of message sent</param>
        /// <param name="content">Content of the message.</param>
        private void SendClientMessage(SystrayMessageTypeEnum type, object content = null)
        {
            // The returned task is not awaited, so the caller continues immediately and the reply
            // is dropped.
            SendClientMessageWithResponse<JsonResponse>(new ProxyMessage(type, content, false));
        }

        /// <summary>
        /// Passes string content to ProxyMessage's string-typed parameter rather than as object;
        /// otherwise it matches the overload above.
        /// </summary>
        private void SendClientMessage(SystrayMessageTypeEnum type, string content)
        {
            SendClientMessageWithResponse<JsonResponse>(new ProxyMessage(type, content, false));
        }

        /// <summary>
        /// fromSystray is true for closes requested by the systray and false for the
        /// initialization-failure path; the publish task is not awaited.
        /// </summary>
        private void CloseTheApp(bool fromSystray)
        {
            _eventAggregator.PublishOnUIThreadAsync(new WindowCloseRequestedMessage(fromSystray));
        }

        private void GetLockerStatuses(LockerStatusesRequest request)
        {
            UpdateStatuses(request.LockerId, request.Statuses);
        }

        private void AggregatedSyncStatusChanged(bool isSyncRunning)
        {
            UpdateAggregatedSyncStatus?.Invoke(this, isSyncRunning);
        }

        private async Task UpdateLockerConversionProgressBar(string progressContent)
        {
            var request = JsonConvert.DeserializeObject<ConversionProgressRequest>(progressContent);
            // Progress is cast to ulong and used for both arguments, e.g. a Progress of 42 gives
            // UpdateProgressBarMessage(42, 42).
            await _eventAggregator.PublishOnUIThreadAsync(new UpdateProgressBarMessage((ulong)request.Progress, (ulong)request.Progress));
        }

        private void OnCloseAppRequested(object sender, EventArgs e)
        {
            _errorMessageService.ShowErrorMessage(Strings.InitializationFailedPleaseRestart);
            CloseTheApp(false);
        }

        /// <summary>
        /// Explicit implementations route ICloudApp lifecycle calls to the inherited Initialize and
        /// Shutdown without adding them to this class's public surface.
        /// </summary>
        void ICloudApp.Initialize()
        {
            Initialize();
        }

        void ICloudApp.Shutdown()
        {
            Shutdown();
        }
    }
}
