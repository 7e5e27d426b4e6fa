/*
 * Drives the visibility of three banners in the file explorer: read-only, file conflict and
 * local-locker warning. Caliburn messages feed it. Mounting a locker or clearing permissions
 * recomputes the read-only and local-locker flags, while a conflict status message sets the
 * conflict flag directly. Commands let the user dismiss the read-only and local-locker banners or
 * open migration instructions. Each visibility property goes through Set so that bound views are
 * notified of changes.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using DevExpress.Mvvm;
using EvriLix.Core.Contracts;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Lockers;
using EvriLix.SystemBase.Utils;
using EvriLix.UIControls.Interfaces;

namespace EvriLix.FileExplorer.ViewModels
{
    [AppScope(Scope.UI)]
    public class BannerContainerViewModel :
        Screen,
        IHandle<MountedLockerPathMessage>,
        IHandle<CurrentLockerPermissionsClearedMessage>,
        IHandle<FileConflictStatusUpdateMessage>
    {
        private readonly ILockerPermissionManager _lockerPermissionManager;
        private readonly ILockerShareEventsService _lockerShareEventsService;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly ILinkOpener _linkOpener;

        // Readonly banner
        private bool _isReadonlyBannerVisible;
        
        // File conflicts banner
        private bool _isFileConflictBannerVisible;
        
        // Local locker warning banner
        private bool _isLocalLockerWarningBannerVisible;

        public BannerContainerViewModel(
            ILockerPermissionManager lockerPermissionManager,
            ILockerShareEventsService lockerShareEventsService,
            IFeatureToggleService featureToggleService,
            ILinkOpener linkOpener
        )
        {
            _lockerPermissionManager = lockerPermissionManager;
            _lockerShareEventsService = lockerShareEventsService;
            _featureToggleService = featureToggleService;
            _linkOpener = linkOpener;

            // Besides hiding the banner here, the dismissal is reported to the share events
            // service. The flag is recomputed from permissions on the next mount or
            // permissions-cleared message, so the banner can reappear.
            CloseReadonlyBanner = new DelegateCommand(() =>
            {
                _lockerShareEventsService.CloseReadonlyBanner();
                IsReadonlyBannerVisible = false;
            });

            OpenLocalLockerMigrationInstructions = new DelegateCommand(() =>
            {
                _linkOpener.ShowLocalLockerMigrationInstructions();
            });

            // Only clears the local flag, so the next mounted-locker message can show the warning
            // again.
            CloseLocalLockerMigrationInstructions = new DelegateCommand(() =>
            {
                IsLocalLockerWarningBannerVisible = false;
            });
        }

        public bool IsReadonlyBannerVisible
        {
            get => _isReadonlyBannerVisible;
            set => Set(ref _isReadonlyBannerVisible, value);
        }

        public bool IsFileConflictBannerVisible
        {
            get => _isFileConflictBannerVisible;
            set => Set(ref _isFileConflictBannerVisible, value);
        }

        public bool IsLocalLockerWarningBannerVisible
        {
            get => _isLocalLockerWarningBannerVisible;
            set => Set(ref _isLocalLockerWarningBannerVisible, value);
        }

        public IDelegateCommand CloseReadonlyBanner { get; set; }

        public IDelegateCommand OpenLocalLockerMigrationInstructions { get; set; }

        public IDelegateCommand CloseLocalLockerMigrationInstructions { get; set; }

        public async Task HandleAsync(MountedLockerPathMessage message, CancellationToken cancellationToken)
        {
            // Only lockers of type Local qualify, so mounting any other type hides the
            // local-locker warning.
            var isLocalLocker = message.Locker.Type == LockerType.Local;
            await SetBannerProperties(isLocalLocker);
        }

        public async Task HandleAsync(CurrentLockerPermissionsClearedMessage message, CancellationToken cancellationToken)
        {
            // Uses the default of false, so clearing permissions always hides the local-locker
            // warning while re-evaluating the read-only banner.
            await SetBannerProperties();
        }

        public Task HandleAsync(FileConflictStatusUpdateMessage message, CancellationToken cancellationToken)
        {
            // Nothing is awaited, so a completed task is returned directly.
            IsFileConflictBannerVisible = message.IsFileConflictDetected;

            return Task.CompletedTask;
        }

        /// <summary>
        /// The read-only flag is set before the await, so it updates before the toggle query
        /// finishes. The local-locker warning needs both the feature toggle and a local locker; for
        /// example, toggle on with a non-local locker leaves it hidden.
        /// </summary>
        private async Task SetBannerProperties(bool isLocalLocker = false)
        {
            IsReadonlyBannerVisible = !_lockerPermissionManager.CanEditAddDeleteFiles();

            var isLocalLockerToggleEnabled = await _featureToggleService.IsRemoveLocalLockersEnabled();

            IsLocalLockerWarningBannerVisible = isLocalLockerToggleEnabled && isLocalLocker;
        }
    }
}
