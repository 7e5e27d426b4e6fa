/*
 * Loads a locker into the current container and drives the UI around it. A first load treats any
 * result other than success as failure and shows an error or master password screen. An ordinary
 * load warns, picks a locker again and retries once. Analytics record each attempt and its outcome
 * with the last source received, and event aggregator messages start a load, record that source,
 * or unload the container when its volume is gone.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Error.Messages;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Onboarding.MasterPassword.Messages;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using BackToExplorerMessage = EvriLix.Data.Client.Messages.BackToExplorerMessage;

namespace EvriLix.Services.LockerLoader {
	[AppScope(scope: Scope.ApplicationComposition, registerAsInterface: true, onAction: AppUsing.Composition | AppUsing.Model)]
	public class LockerLoaderService : ILockerLoaderService,
		IHandle<LockerInitializedFromSourceMessage>,
		IHandle<ContainerReadyForInitializationMessage>,
		IHandle<OperationVolumeDoesNotExistMessage> {
		private readonly ICurrentContainer _currentContainer;
		private readonly IEventAggregator _eventAggregator;
		private readonly ILockerManager _lockerManager;
		private readonly IMessageDialogService _messageDialogService;
		private readonly IMounterService _mounterService;
		private readonly ILockerEventsWrapper _lockerEventsWrapper;
		private readonly INavigator _navigator;

		/// <summary>
		/// Set only by the LockerInitializedFromSourceMessage handler; until that message arrives
		/// it holds its default value, which is still passed to Load and to analytics.
		/// </summary>
		private LockerSource _loadSource;

		public LockerLoaderService(
			ICurrentContainer currentContainer,
			IEventAggregator eventAggregator,
			ILockerManager lockerManager,
			IMessageDialogService messageDialogService,
			INavigator navigator,
			IMounterService mounterService,
			ILockerEventsWrapper lockerEventsWrapper) {
			_currentContainer = currentContainer;
			_eventAggregator = eventAggregator;
			_lockerManager = lockerManager;
			_messageDialogService = messageDialogService;
			_navigator = navigator;
			_mounterService = mounterService;
			_lockerEventsWrapper = lockerEventsWrapper;
		}

		/// <summary>
		/// Whatever the result, the sequence ends by enabling auto-lock, going back to the explorer
		/// and publishing LockerLoadedMessage(true); only a failed load adds StopOnboardingMessage,
		/// sent after search mode is switched off.
		/// </summary>
		public async Task LoadLocker(bool isFirstLoad = false) {
			bool isLockerLoaded = await InitLockerLoad(isFirstLoad);

			await _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(false));

			if (!isLockerLoaded) {
				await _eventAggregator.PublishOnUIThreadAsync(new StopOnboardingMessage());
			}

			await _eventAggregator.PublishOnUIThreadAsync(new EnableAutoLockMessage());
			await _eventAggregator.PublishOnUIThreadAsync(new BackToExplorerMessage());
			await _eventAggregator.PublishOnUIThreadAsync(new LockerLoadedMessage(true));
		}

		private async Task<bool> InitLockerLoad(bool isFirstLoad) {
			// A locker is picked when this is a first load or no container is set; otherwise the
			// container already set is loaded. If picking finds nothing, the method returns false
			// before any analytics event is sent.
			bool init = isFirstLoad || !_currentContainer.HasValue;

			if (init && !await SetAvailableLockerContainer()) {
				return false;
			}

			Locker locker = _currentContainer.GetLocker();
			_lockerEventsWrapper.SendOpenLockerAttemptToAnalytics(locker, _loadSource);

			bool isSuccess;
			if (!isFirstLoad) {
				isSuccess = await HandleOrdinaryLoad();
			} else {
				isSuccess = await HandleFirstLoad();
			}

			HandleAnalyticsAfterLoad(locker, isSuccess);

			return isSuccess;
		}

		private void HandleAnalyticsAfterLoad(Locker locker, bool isSuccess) {
			if (isSuccess) {
				_lockerEventsWrapper.SendOpenLockerSuccessToAnalytics(locker, _loadSource);
			} else {
				_lockerEventsWrapper.SendOpenLockerAppFailureToAnalytics(locker, _loadSource);
			}
		}

		private async Task<bool> SetAvailableLockerContainer() {
			Locker[] lockers = _lockerManager.Lockers
				.Where(item => item.SyncStatus != LockerStatus.Shredding && !item.IsNotAccessible).ToArray();

			if (lockers.Length == 0) {
				return false;
			}

			// Lockers being shredded or marked not accessible were dropped above; the rest are
			// tried in the manager's order, and the first non-null one whose mount check succeeds
			// becomes the current container. For example, if the first of two candidates fails
			// IsLockerMountable and the second passes, the second is chosen.
			foreach (Locker locker in lockers) {
				if (locker == null || !(await _mounterService.IsLockerMountable(locker.Path)).Success) {
					continue;
				}

				_currentContainer.Initialize(new LockerContainer(locker.Path));
				return true;
			}

			return false;
		}

		private async Task<bool> HandleOrdinaryLoad() {
			Result<LockerLoadResult> result = await _currentContainer.Load(_loadSource);

			// MasterPasswordLost counts as success on this path, unlike in HandleFirstLoad, so no
			// warning is shown for it.
			if (result.Value == LockerLoadResult.Success || result.Value == LockerLoadResult.MasterPasswordLost) {
				return true;
			}

			// The result's own error text wins when present; otherwise the enum description is
			// used, or the generic message if it has none.
			_messageDialogService.ShowWarningMessage(
				string.IsNullOrWhiteSpace(result.Error) ? GetLockerLoadingError(result.Value) : result.Error,
				Strings.EvriLixTitle);

			bool available = await SetAvailableLockerContainer();
			if (!available) {
				return false;
			}

			// A single retry after re-picking a locker. Its Success flag, not its
			// LockerLoadResult, decides the outcome, and a second failure shows no further
			// warning.
			Result<LockerLoadResult> loadAgain = await _currentContainer.Load(_loadSource);
			return loadAgain.Success;
		}

		private async Task<bool> HandleFirstLoad() {
			Result<LockerLoadResult> result = await _currentContainer.Load(_loadSource);

			if (result.Value != LockerLoadResult.Success) {
				await HandleErrorWindow(result.Value);
				return false;
			}

			return true;
		}

		private Task HandleErrorWindow(LockerLoadResult loadResult) {
			switch (loadResult) {
				// On a first load a lost master password counts as failure and leads to the
				// password entry screen, except while the main app is locked.
				case LockerLoadResult.MasterPasswordLost: {
					if (SettingsManager.IsMainAppLocked) {
						// Do not show master password enter screen
						// if the Main app is locked by Onboarding.
						return Task.CompletedTask;
					}

					return _eventAggregator.PublishOnUIThreadAsync(new ShowEnterMasterPasswordScreenMessage());
				}
				// A missing folder fails the load without any error screen.
				case LockerLoadResult.FolderNotFound:
					return Task.CompletedTask;
				case LockerLoadResult.InvalidParentFolder:
				case LockerLoadResult.FreshInstallWithoutLockerFile:
				case LockerLoadResult.DeviceIsMissingAccess:
				case LockerLoadResult.MountPointCreationFailure:
				case LockerLoadResult.MountingNotSupportedOnFileSystem:
				case LockerLoadResult.CantMountTwice:
				default:
					return _eventAggregator.PublishOnUIThreadAsync(new ShowErrorScreenMessage(GetLockerLoadingError(loadResult)));
			}
		}

		private string GetLockerLoadingError(LockerLoadResult loadResult) {
			return loadResult.ToDescription() ?? Strings.SomethingWentWrong;
		}

		public Task HandleAsync(LockerInitializedFromSourceMessage message, System.Threading.CancellationToken cancellationToken) {
			_loadSource = message.Source;

			return Task.CompletedTask;
		}

		public Task HandleAsync(ContainerReadyForInitializationMessage message, System.Threading.CancellationToken cancellationToken) {
			// The load is started without being awaited, so the handler returns before the locker
			// finishes loading; it runs as an ordinary load with isFirstLoad false.
			_ = LoadLocker();

			return Task.CompletedTask;
		}

		public async Task HandleAsync(OperationVolumeDoesNotExistMessage message, System.Threading.CancellationToken cancellationToken) {
			await _currentContainer.Unload();

			await _eventAggregator.PublishOnUIThreadAsync(new ShowErrorScreenMessage(Strings.IssuesAccessingMountPoint));
		}
	}
}
