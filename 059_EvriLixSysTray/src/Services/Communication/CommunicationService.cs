using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using EvriLix.Data.Events;
using EvriLix.Data.Exceptions;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.FileSystem.Shared.LockerCreation;
using EvriLix.FileSystem.Shared.Structure.Locker;
using Newtonsoft.Json;

namespace EvriLix.SysTray.Services.Communication
{
    /// <summary>
    /// The tray's side of its messaging with the main app: answers the app's messages on the tray's
    /// channel and sends the tray's messages over the app's channel.
    /// </summary>
    public class CommunicationService : CommunicationServiceBase, ICommunicationService
    {
        private readonly Lazy<ILockerConversionService> _lockerConversionService;
        private readonly Lazy<IOrganizationInfoGrpcService> _organizationInfoService;
        private readonly Lazy<IFileSystemNotificationService> _fileSystemNotificationService;
        private readonly Lazy<IMounterHelper> _mounterHelper;
        private readonly Lazy<ILockerContainerCreator> _lockerContainerCreator;

        public CommunicationService(Lazy<ILockerConversionService> lockerConversionService,
                                    Lazy<IOrganizationInfoGrpcService> organizationInfoService,
                                    Lazy<IFileSystemNotificationService> fileSystemNotificationService,
                                    Lazy<IMounterHelper> mounterHelper,
                                    Lazy<ILockerContainerCreator> lockerContainerCreator)
        {
            _lockerConversionService = lockerConversionService;
            _organizationInfoService = organizationInfoService;
            _fileSystemNotificationService = fileSystemNotificationService;
            _mounterHelper = mounterHelper;
            _lockerContainerCreator = lockerContainerCreator;
        }

        /// <summary>
        /// The main app's CommunicationService uses the same two names the other way round.
        /// </summary>
        protected override string HostChannelName => "EvriLix-systray-communication-channel";

        protected override string ClientChannelName => "EvriLix-app-communication-channel";

        protected override bool IsSingleCallSession => false;

        /// <summary>
        /// True while the main app serves its channel.
        /// </summary>
        public bool CheckAppRunning() => IsClientChannelActive();

        public Task<Result<JsonResponse>> SendMessage(ProxyMessage message) =>
            SendClientMessageWithResponse<JsonResponse>(message);

        /// <summary>
        /// Relays a file system change to the main app.
        /// </summary>
        public void OnFileSystemChanged(object sender, FileSystemChangeArgs e) =>
            _fileSystemNotificationService.Value.NotifyFileSystemChanged(e);

        public Task<Result<JsonResponse>> CloseMainApp() => Send(AppMessageTypeEnum.CloseTheApp);

        public Task<Result<JsonResponse>> UpdateAggregatedSyncStatus(bool isSyncRunning) =>
            Send(AppMessageTypeEnum.UpdateAggregatedSyncStatus, isSyncRunning.ToString());

        public void ShowErrorMessage(string message) => Send(AppMessageTypeEnum.OperationFailed, message);

        public void LockerConversionFailed() => ShowErrorMessage(Strings.ConvertLockerFailedTryAgain);

        public void LockerTypeConversionStart(bool isSharedLocker) =>
            Send(AppMessageTypeEnum.ConvertLocker, JsonConvert.SerializeObject(isSharedLocker));

        public void LockerTypeConversionInitializeProgress(int total) =>
            Send(AppMessageTypeEnum.LockerPostConversion, total.ToString());

        public void LockerTypeConversionProgress(ConversionProgressRequest progress) =>
            Send(AppMessageTypeEnum.ConversionProgressUpdate, JsonConvert.SerializeObject(progress));

        public void LockerTypeConverted(Locker locker) =>
            Send(AppMessageTypeEnum.ConvertLockerSuccess, locker.ContainerNameUnextended());

        private Task<Result<JsonResponse>> Send(AppMessageTypeEnum type, string content = null) =>
            SendClientMessageWithResponse<JsonResponse>(new ProxyMessage(type, content));

        /// <summary>
        /// Answers the main app's messages; a message that the tray does not serve gets
        /// MethodNotImplemented.
        /// </summary>
        protected override async Task<string> OnHostInvoked(ProxyMessage message)
        {
            switch ((SystrayMessageTypeEnum)message.MessageType)
            {
                case SystrayMessageTypeEnum.GetVersion:
                case SystrayMessageTypeEnum.GetSystrayVersion:
                    return new VersionResponse(ApplicationSettings.AssemblyVersion).ToJson();
                case SystrayMessageTypeEnum.GetOrganizationInfo:
                    return new OrganizationInfoResponse(await _organizationInfoService.Value.GetOrganizationInfo()).ToJson();
                case SystrayMessageTypeEnum.ConvertLocker:
                    var request = JsonConvert.DeserializeObject<ConvertLockerRequest>(message.Content);
                    // The app does not wait: the conversion reports its progress and outcome itself.
                    TaskRunner.Run(() => _lockerConversionService.Value.ConvertLocker(request.LockerToConvert, request.Destination, this));
                    return new JsonResponse().ToJson();
                case SystrayMessageTypeEnum.TryLoadLocker:
                case SystrayMessageTypeEnum.TryLoadLockerUnsafe:
                    return (await TryLoadLocker(message.Content, (SystrayMessageTypeEnum)message.MessageType == SystrayMessageTypeEnum.TryLoadLockerUnsafe)).ToJson();
                case SystrayMessageTypeEnum.RestoreLockerConfig:
                    var restoreRequest = JsonConvert.DeserializeObject<LockerConfigRestoreRequest>(message.Content);
                    var restored = await _lockerContainerCreator.Value.Restore(restoreRequest.Locker, restoreRequest.ContainerGuid, restoreRequest.Overwrite);
                    return (restored.Success ? restored.Value : new LockerCreateResult(ErrorCode.FailedToRestoreLockerConfig, restored.Error)).ToJson();
                default:
                    return new JsonResponse(ErrorCode.MethodNotImplemented, ((SystrayMessageTypeEnum)message.MessageType).ToString()).ToJson();
            }
        }

        /// <summary>
        /// Mounts the locker at the path; the app reads a failure from LoadResult and opens the
        /// decrypted path of a mounted one.
        /// </summary>
        private async Task<TryLoadLockerResult> TryLoadLocker(string path, bool unsafeMount)
        {
            var container = new LockerContainer(path);
            try
            {
                var loadResult = unsafeMount
                    ? await _mounterHelper.Value.UnsafeMountLocker(container)
                    : await _mounterHelper.Value.MountLocker(container);
                if (loadResult != LockerLoadResult.Success)
                {
                    return new TryLoadLockerResult(loadResult);
                }

                if (!_mounterHelper.Value.IsMounted(path, out var mounted))
                {
                    return new TryLoadLockerResult(LockerLoadResult.MountFailed, Strings.FailedToMount);
                }

                // The locker the app opens is its active one, which unmounting the inactive lockers keeps.
                mounted.IsActive = true;
                return new TryLoadLockerResult(loadResult, decryptedPath: mounted.DecryptedPath);
            }
            catch (MountException e)
            {
                return new TryLoadLockerResult(LockerLoadResult.MountFailed, e.Message);
            }
        }
    }
}
