/*
 * Opens locker-related dialogs by resolving a fresh view model from the Autofac context for each
 * call and showing it modally. Call arguments reach the view model's constructor as typed
 * parameters. Most dialogs show themselves through their own ShowDialog, while a few confirmations
 * are shown through the Caliburn window manager. Deleting and converting a locker are guarded
 * first: if the locker is mounted and its decrypted path has file operations running, a warning
 * appears instead of the dialog. Conversion adds a cloud-sync check and an internet check, in that
 * order. The fields are set once in the constructor and are not changed afterwards.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Autofac;
using Caliburn.Micro;
using EvriLix.UpdateReleaseNotes.ViewModels;
using EvriLix.Cloud.ViewModels;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.FileSyncErrorDialog.ViewModels;
using EvriLix.FilesInUseDialog.ViewModels;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.OnboardingUI.ViewModels;
using EvriLix.ProgressBar.ViewModels;
using EvriLix.ProgressBar.Views;
using EvriLix.Services.LockerDialog.Messages;
using EvriLix.Services.LockerDialog.Models;
using EvriLix.Services.LockerDialog.ViewModels;
using EvriLix.Services.LockerDialog.Views;
using EvriLix.Services.Messages;
using EvriLix.Settings.ViewModels;
using EvriLix.Sidebar.LeftSideBar.ViewModels;
using EvriLix.SystemBase.Utils;
using EvriLix.Application;
using EvriLix.UIControls.Windows;
using EvriLix.ShareUI.Abstract.ViewModels;
using EvriLix.ShareUI.Models;
using EvriLix.ShareUI.ViewModels;

namespace EvriLix.Services.LockerDialog
{
    [AppScope(Scope.InstancePerDependency, true, AppUsing.NavigationUI)]
    public class LockerDialogService : ILockerDialogService
    {
        private readonly IWindowManager _windowManager;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// The container every dialog view model is resolved from, so each call gets a new
        /// instance; TypedParameter arguments are matched to the view model's constructor
        /// parameters by type.
        /// </summary>
        private readonly IComponentContext _componentContext;

        private readonly IUserOnboardingEventsServiceWrapper _onboardingEvents;
        private readonly IMounterService _mounterService;
        private readonly IFileSystemManager _fileSystemManager;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IConnectivityClient _connectivityClient;
        private readonly ILockerEventsWrapper _lockerEventsWrapper;

        public LockerDialogService(
            IWindowManager windowManager,
            IEventAggregator eventAggregator,
            IComponentContext componentContext,
            IUserOnboardingEventsServiceWrapper onboardingEvents,
            IMounterService mounterService,
            IFileSystemManager fileSystemManager,
            IMessageDialogService messageDialogService,
            IConnectivityClient connectivityClient,
            ILockerEventsWrapper lockerEventsWrapper
        )
        {
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;
            _componentContext = componentContext;

            _onboardingEvents = onboardingEvents;
            _mounterService = mounterService;
            _fileSystemManager = fileSystemManager;
            _messageDialogService = messageDialogService;
            _connectivityClient = connectivityClient;
            _lockerEventsWrapper = lockerEventsWrapper;
        }

        /// <summary>
        /// Shows a progress window that is not modal and returns its view model, so the caller can
        /// keep pushing progress into it while it stays open.
        /// </summary>
        public async Task<IManualUpdateProgressBarViewModel> ShowManualProgressBarDialog(string title, long maxSize)
        {
            var uiDispatcher = System.Windows.Application.Current.Dispatcher;

            // Off the UI thread, the whole method re-runs on the dispatcher. Invoke hands back
            // that call's Task, and awaiting it yields the view model created on the UI thread.
            if (!uiDispatcher.CheckAccess())
            {
                return await uiDispatcher.Invoke(() => ShowManualProgressBarDialog(title, maxSize));
            }

            // Title and MaxValue are set before showing, so the window opens with them already in
            // place.
            var progressBar = _componentContext.Resolve<ProgressBarViewModel>();
            progressBar.Title = title;
            progressBar.MaxValue = maxSize;

            // ShowWindowAsync does not wait for the window to close; it returns once the window is
            // up.
            await _windowManager.ShowWindowAsync(progressBar);

            return progressBar;
        }

        public Task ShowAbout()
        {
            return _componentContext.Resolve<AboutViewModel>().ShowDialog();
        }

        public Task ShowAcknowledgments()
        {
            return _componentContext.Resolve<AcknowledgmentsViewModel>().ShowDialog();
        }

        public Task<DialogResult> ShowCopyOrMoveAlert(bool isCloudLocker)
        {
            return _componentContext.Resolve<CopyOrMoveAlertViewModel>(TypedParameter.From(isCloudLocker)).ShowDialog();
        }

        public Task<DialogResult> ShowLockerFilesInUseDialog()
        {
            return _componentContext.Resolve<FilesInUseDialogViewModel>().ShowDialog();
        }

        public Task<DialogResult> ShowConfirmCloseWhileEncrypting()
        {
            return _componentContext.Resolve<ConfirmCloseWhileEncryptingViewModel>().ShowDialog();
        }

        public async Task ShowRemoveFromSidebarConfirmation(Locker locker)
        {
            var viewModel = _componentContext.Resolve<RemoveFromSideBarConfirmationViewModel>(TypedParameter.From(locker));
            // The confirmation takes its locker from the message it handles, and shows as a window.
            await viewModel.HandleAsync(new ShowRemoveFromSidebarConfirmationMessage(locker), CancellationToken.None);
            await _windowManager.ShowDialogAsync(viewModel);
        }

        public Task<DialogResult> ShowUpdateReleaseNotesDialog(ReleaseInfo releaseInfo, bool showReleaseNotesOnly)
        {
            var releaseNotesDialog = _componentContext.Resolve<UpdateReleaseNotesDialogViewModel>();
            // ShowReleaseNotesOnly first: setting ReleaseInformation builds the texts from it.
            releaseNotesDialog.ShowReleaseNotesOnly = showReleaseNotesOnly;
            releaseNotesDialog.ReleaseInformation = releaseInfo;
            return releaseNotesDialog.ShowDialog();
        }

        /// <summary>
        /// Reports the onboarding action, closes any open onboarding popup, and only then opens the
        /// create dialog, so the two don't overlap.
        /// </summary>
        public async Task ShowCreateNewLockerDialog(LockerSource lockerSource)
        {
            _onboardingEvents.OnboardingPopupActionDone("CreateLocker");
            // close welcome popup (if is open)
            await _eventAggregator.PublishOnUIThreadAsync(new CloseOnboardingPopupMessage());
            await _componentContext.Resolve<CreateLockerViewModel>(TypedParameter.From(lockerSource)).ShowDialog();
        }

        public Task ShowConvertToLockerDialog(string lockerPath, string sourcePath)
        {
            // Both paths go into one ConvertToLockerData, which the view model's constructor takes
            // and unpacks.
            var convertData = new ConvertToLockerData { LockerPath = lockerPath, SourcePath = sourcePath };

            return _componentContext.Resolve<ConvertToLockerDialogViewModel>(TypedParameter.From(convertData)).ShowDialog();
        }

        public Task ShowLockerNameSyncError(string lockerName)
        {
            return _componentContext.Resolve<LockerNameSyncErrorViewModel>(TypedParameter.From(lockerName)).ShowDialog();
        }

        public Task<DialogResult> ShowDownloadFilesDialog(Locker locker, SimplifiedNLCloudFile[] files)
        {
            // Only the locker's id and the file array are passed, not the Locker itself.
            return _componentContext.Resolve<DownloadFilesViewModel>(TypedParameter.From(locker.LockerId), TypedParameter.From(files)).ShowDialog();
        }

        public Task ShowLockerUnavailableDialog(Locker locker)
        {
            return _componentContext.Resolve<LockerUnavailableViewModel>(TypedParameter.From(locker)).ShowDialog();
        }

        public Task ShowSyncFailed(Locker locker)
        {
            return _componentContext.Resolve<SyncFailedViewModel>(TypedParameter.From(locker)).ShowDialog();
        }

        public Task ShowFileSyncErrorDialog(Locker locker)
        {
            return _componentContext.Resolve<FileSyncErrorDialogViewModel>(TypedParameter.From(locker)).ShowDialog();
        }

        public Task ShowLeaveLockerConfirmationDialog(string lockerName, Func<Task> leaveLockerTask)
        {
            var leaveLockerConfirmationViewModel = _componentContext.Resolve<LeaveLockerConfirmationViewModel>(
                    TypedParameter.From(lockerName),
                    TypedParameter.From(leaveLockerTask)
                );
            // The confirmation shows its header and runs its leave action, both set from this call's arguments.
            leaveLockerConfirmationViewModel.HeaderText = string.Format(Strings.LeaveLockerConfirmationHeader, lockerName);
            leaveLockerConfirmationViewModel.LeaveLockerAction = _ => leaveLockerTask();

            return _windowManager.ShowDialogAsync(leaveLockerConfirmationViewModel);
        }

        public Task ShowRemoveLockerAccessConfirmationDialog(Locker locker, string? receiver, Func<Task> removeAccessTask)
        {
            var removeDialog = _componentContext.Resolve<RemoveShareAccessConfirmationViewModel>(
                TypedParameter.From(locker),
                TypedParameter.From(receiver),
                TypedParameter.From(removeAccessTask)
            );
            // The dialog's two callback arguments are ignored; confirming just runs the caller's
            // removeAccessTask.
            removeDialog.RemoveAccessAction = (_, _) => removeAccessTask();
            // Fills the dialog from the locker and the receiver before it is displayed; receiver
            // is declared nullable.
            removeDialog.Show(locker, receiver);

            return _windowManager.ShowDialogAsync(removeDialog);
        }

        public Task OpenLockerShareDialog(Locker locker)
        {
            return _componentContext
                .Resolve<ShareLockerWindowViewModel>(TypedParameter.From(locker))
                .ShowDialog();
        }

        public Task ShowAddPeopleToShareDialog(Locker locker)
        {
            return _componentContext.Resolve<AddPeopleViewModel>(TypedParameter.From(locker))
                .ShowDialog();
        }

        public Task ShowShareFileViaLinkDialog(Guid lockerId, Guid fileId, ShareFileViaLinkData shareViaLinkData = null)
        {
            // The two Guids are packed into one identifier so the view model receives them as a
            // single typed parameter.
            var lockerFileId = new LockerFileIdentifier()
            {
                LockerId = lockerId,
                FileId = fileId
            };

            return _componentContext
                .Resolve<ShareFileViaLinkViewModel>(TypedParameter.From(lockerFileId), TypedParameter.From(shareViaLinkData))
                .ShowDialog();
        }

        /// <summary>
        /// Chooses the dialog from the status. Unavailable shows the unavailable dialog.
        /// RequiresManualAction with, say, 3 SyncErrorFiles shows the file sync error dialog, and
        /// with a null or empty list shows the sync-failed dialog. Any other status shows nothing
        /// and returns a completed task.
        /// </summary>
        public Task ShowStatusDialog(LockerStatus status, Locker locker)
        {
            switch (status)
            {
                case LockerStatus.Unavailable: return ShowLockerUnavailableDialog(locker);
                case LockerStatus.RequiresManualAction:

                    if (locker.SyncErrorFiles != null && locker.SyncErrorFiles.Count > 0)
                    {
                        return ShowFileSyncErrorDialog(locker);
                    }

                    return ShowSyncFailed(locker);
            }

            return Task.CompletedTask;
        }

        public async Task OpenDeleteLockerModal(Locker locker)
        {
            // The mount check supplies the decrypted path, which is where running file operations
            // are looked up; an unmounted locker skips that check and goes straight to the delete
            // dialog.
            MountResult lockerMounted = await _mounterService.IsMounted(locker.Path);

            if (lockerMounted.IsMounted && _fileSystemManager.AnyOperationsOnLocker(lockerMounted.DecryptedPath))
            {
                _messageDialogService.ShowWarningMessage(Strings.LockerDeleteFailOperationsInProgress, Strings.EvriLixTitle);
                return;
            }

            await _componentContext.Resolve<DeleteLockerViewModel>(TypedParameter.From(locker)).ShowDialog();
        }

        /// <summary>
        /// Runs three checks in a fixed order: cloud sync, then file operations on the mounted
        /// locker, then internet access. The first one that fails shows its warning and stops the
        /// method. The analytics event and the dialog come only after all three pass.
        /// </summary>
        public async Task ConvertLockerType(Locker locker)
        {
            // Only a cloud locker that is currently syncing is blocked here; local lockers pass
            // this check.
            if (locker.IsCloudLocker() && locker.SyncStatus.IsSyncing())
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotConvert_SyncInprogress, Strings.EvriLixTitle);
                return;
            }

            MountResult lockerMounted = await _mounterService.IsMounted(locker.Path);
            if (lockerMounted.IsMounted && _fileSystemManager.AnyOperationsOnLocker(lockerMounted.DecryptedPath))
            {
                _messageDialogService.ShowWarningMessage(Strings.CannotConvert_FileOpInProgress, Strings.EvriLixTitle);
                return;
            }

            if (!await _connectivityClient.IsInternetConnectionAvailable(true))
            {
                // Unlike the other warnings, this one is shown with an empty title.
                _messageDialogService.ShowWarningMessage(Strings.CannotConvertLocker, String.Empty);
                return;
            }

            // Passes true when the locker is not a cloud locker.
            _lockerEventsWrapper.SendConvertLockerIntentToAnalytics(!locker.IsCloudLocker());
            
            await _componentContext.Resolve<ConvertLockerTypeViewModel>(TypedParameter.From(locker)).ShowDialog();
        }

        public Task ShowWelcomeScreen()
        {
            return _componentContext.Resolve<WelcomeViewModel>().ShowDialog();
        }

        public Task ShowReadonlyWarning()
        {
            return _componentContext.Resolve<ReadonlyLockerWarningViewModel>().ShowDialog();
        }

        public Task ShowShareLockerViaLinkDeleteScreen(ShareLockerViaLinkData shareViaLinkData)
        {
            return _componentContext.Resolve<DeleteSharedLockerLinkViewModel>(TypedParameter.From(shareViaLinkData)).ShowDialog();
        }

        public Task ShowShareFileViaLinkDeleteScreen(Guid fileId, ShareFileViaLinkData shareViaLinkData)
        {
            return _componentContext.Resolve<DeleteSharedFileLinkViewModel>(
                        TypedParameter.From(fileId), 
                        TypedParameter.From(shareViaLinkData)
                    )
                    .ShowDialog();
        }
    }
}
