/*
 * Backs the create-locker dialog: the user names a locker and picks cloud or local, plus a folder
 * for local. CreateLocker validates the choice, asks ILockerInitializer to create the locker,
 * reports the attempt and outcome to analytics, opens the main lockers section and closes. A
 * one-slot semaphore and the _isLockerCreated flag limit creation to one run at a time and one
 * success per dialog. Close, Cancel and deactivation all release the semaphore if it is held. A
 * feature toggle read at initialization can move the validated and reported location into the
 * cloud folder even for a local choice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Application.Utils;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Settings;
using EvriLix.Core.Wrappers;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.LockerDialog.Enums;
using EvriLix.Services.LockerDialog.ViewModels;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    using IFeatureToggleService = EvriLix.Core.Contracts.IFeatureToggleService;

    public class CreateLockerViewModel : BrowsableLockerDialogViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageDialogService _messageDialogService;
        private readonly ILockerInitializer _lockerInitializer;
        private readonly IConnectivityClient _connectivityClient;
        private readonly ILockerEventsWrapper _lockerEventsWrapper;
        private readonly ILockerManager _lockerManager;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// The name field starts as the localized Untitled text.
        /// </summary>
        private string _lockerName = Strings.Untitled;
        private CloudOrLocalEnum _cloudOrLocalOption;
        /// <summary>
        /// One slot, initially free: CurrentCount is 0 while a CreateLocker run holds it.
        /// </summary>
        private readonly SemaphoreSlim _createSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Set only after a successful creation; once true, every later CreateLocker call returns
        /// immediately.
        /// </summary>
        private bool _isLockerCreated = false;

        private bool _isBusy;
        private LockerSource _source;
        private bool _isRemoveLocalLockersEnabled;

        public CreateLockerViewModel(IEventAggregator eventAggregator,
            EvriLix.UICommon.Interfaces.IDialogService dialogService,
            IFileDialogService fileDialogService,
            IMessageDialogService messageDialogService,
            ILockerInitializer lockerInitializer,
            IConnectivityClient connectivityClient,
            ILockerEventsWrapper lockerEventsWrapper,
            ILockerManager lockerManager,
            IFeatureToggleService featureToggleService,
            IMelranexLogger logger,
            LockerSource source)
             : base(dialogService, fileDialogService, messageDialogService)
        {
            _logger = logger;
            _messageDialogService = messageDialogService;

            _lockerInitializer = lockerInitializer;
            _connectivityClient = connectivityClient;
            _lockerEventsWrapper = lockerEventsWrapper;
            _lockerManager = lockerManager;
            _featureToggleService = featureToggleService;

            _eventAggregator = eventAggregator;
            _source = source;
            LockerLocation = SettingsManager.GetLockersFolderPath();
        }

        public string LockerName
        {
            get => _lockerName;
            set => Set(ref _lockerName, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public CloudOrLocalEnum CloudOrLocalOption
        {
            get => _cloudOrLocalOption;
            set => Set(ref _cloudOrLocalOption, value);
        }

        /// <summary>
        /// A Local choice makes the destination a folder the user picks through the base dialog.
        /// </summary>
        public override bool LocalDestination => CloudOrLocalOption == CloudOrLocalEnum.Local;

        public override DialogType DialogType => DialogType.CreateLocker;

        public bool IsRemoveLocalLockersEnabled
        {
            get => _isRemoveLocalLockersEnabled;
            set => Set(ref _isRemoveLocalLockersEnabled, value);
        }

        public async Task CreateLocker()
        {
            // A quick return for a click that arrives while the slot is taken or after a locker
            // was already made. A caller that passes this check just as another run takes the slot
            // waits at WaitAsync instead of returning.
            if (_createSemaphore.CurrentCount is 0 ||
                _isLockerCreated)
            {
                return;
            }

            // Declared outside the try so the catch blocks can report it; it is still empty if the
            // failure happens before it is assigned.
            var realLockerLocation = string.Empty;

            await _createSemaphore.WaitAsync();
            try
            {
                IsBusy = true;
                // This location is used only for the attempt event, name validation and failure
                // reports; the creation below picks its path from CloudOrLocalOption alone. For
                // Cloud, or when the remove-local-lockers toggle is on, it is CloudLockerPath\<new
                // guid>; otherwise it is LockerLocation. So a Local choice with the toggle on is
                // validated against the cloud folder but created under LockerLocation.
                realLockerLocation = CloudOrLocalOption == CloudOrLocalEnum.Cloud || IsRemoveLocalLockersEnabled
                    ? System.IO.Path.Combine(SettingsManager.CloudLockerPath, Guid.NewGuid().ToString())
                    : LockerLocation;

                _lockerEventsWrapper.SendLockerCreateAttemptToAnalytics(realLockerLocation, _source);

                // A failed check has already shown a warning and reported a user failure. The
                // finally block still frees the slot and clears IsBusy, so the dialog stays open
                // for another try.
                if (!await ValidateLockerName(realLockerLocation, GetTargetLockerType()))
                {
                    return;
                }

                Core.Functional.Result<LockerCreateResult> result;
                switch (CloudOrLocalOption)
                {
                    case CloudOrLocalEnum.Cloud:
                        // The cloud initializer receives only the name and source, so the guid
                        // folder built above is not passed on.
                        result = await _lockerInitializer.CreateCloudLocker(LockerName, _source);
                        break;
                    case CloudOrLocalEnum.Local:
                        // The name is extended into a container name and joined to the chosen
                        // folder; with LockerLocation D:\Lockers and name Tax the path is
                        // D:\Lockers\ followed by the extended form of Tax.
                        var lockerContainerName = LockerContainerPath.Extended(LockerName);
                        var lockerPath = System.IO.Path.Combine(LockerLocation, lockerContainerName);
                        result = await _lockerInitializer.CreateLocalLocker(lockerPath, _source);
                        break;
                    default:
                        // Any option other than Cloud or Local already throws in
                        // GetTargetLockerType during validation; either throw lands in the general
                        // catch below.
                        throw new ArgumentOutOfRangeException();
                }

                if (!result.Success)
                {
                    _messageDialogService.ShowErrorMessage(Strings.FailedToCreateLocker);
                    _lockerEventsWrapper.SendLockerCreateAppFailureToAnalytics(realLockerLocation, result.Error);
                    return;
                }

                // The success event carries the locker found by extending the returned path and
                // looking it up in the locker manager.
                _lockerEventsWrapper.SendLockerCreateSuccessToAnalytics(GetCreatedLocker(result.Value.Path), _source);

                _isLockerCreated = true;

                // Opens the main lockers section on the UI thread before the dialog closes.
                await _eventAggregator.PublishOnUIThreadAsync(new ToggleLockersSectionMessage(LockersSectionType.MainSection, true));

                await Close(DialogResult.None);
            }
            catch (System.ComponentModel.Win32Exception e) when (e.NativeErrorCode == 5)
            {
                _messageDialogService.ShowWarningMessage(Strings.NoPermissionsForFolder, Strings.EvriLixTitle);
                _lockerEventsWrapper.SendLockerCreateUserFailureToAnalytics(realLockerLocation, Strings.NoPermissionsForFolder);
            }
            catch (Exception exception)
            {
                _messageDialogService.ShowWarningMessage(Strings.CouldNotCreateLocker, Strings.EvriLixTitle);
                _lockerEventsWrapper.SendLockerCreateAppFailureToAnalytics(realLockerLocation, Strings.CouldNotCreateLocker);
                _logger.Error("Could not create locker", exception, MelranexLoggerScope.Persistent);
            }
            finally
            {
                // Frees the slot on early returns and exceptions. After a success, Close has
                // already released it, so the count is 1 here and nothing happens.
                TryReleaseSemaphore();
                IsBusy = false;
            }
        }

        private Locker GetCreatedLocker(string path)
        {
            return _lockerManager.FindLocker(LockerContainerPath.Extended(path));
        }

        /// <summary>
        /// Maps the option to the locker type used by name validation and throws for any other
        /// value.
        /// </summary>
        private LockerType GetTargetLockerType()
        {
            switch (CloudOrLocalOption)
            {
                case CloudOrLocalEnum.Cloud: return LockerType.Cloud;
                case CloudOrLocalEnum.Local: return LockerType.Local;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private async Task<bool> ValidateLockerName(string lockerPath, LockerType lockerType)
        {
            var errorText = await GetErrorText(lockerPath, lockerType);
            if (!string.IsNullOrWhiteSpace(errorText))
            {
                _messageDialogService.ShowWarningMessage(errorText, Strings.EvriLixTitle);
                _lockerEventsWrapper.SendLockerCreateUserFailureToAnalytics(lockerPath, errorText);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The name rules are checked first, and a forced internet check runs only when they pass.
        /// A bad name is therefore reported without a network probe, and every valid attempt needs
        /// a live connection, local ones included. An empty string means no error.
        /// </summary>
        private async Task<string> GetErrorText(string lockerPath, LockerType lockerType)
        {
            var lockerNameValidationResult = LockerNameValidator.ValidateNewLockerName(LockerName, lockerPath, lockerType);
            if (!lockerNameValidationResult.Success)
            {
                return lockerNameValidationResult.Error;
            }

            if (!await _connectivityClient.IsInternetConnectionAvailable(forceCheck: true))
            {
                return Strings.NoInternetConnection;
            }

            return string.Empty;
        }

        /// <summary>
        /// The toggle is read once per initialization, after the base class has initialized, and
        /// steers the location chosen in CreateLocker.
        /// </summary>
        protected override async Task OnInitializeAsync(CancellationToken cancellationToken)
        {
            await base.OnInitializeAsync(cancellationToken);
            IsRemoveLocalLockersEnabled = await _featureToggleService.IsRemoveLocalLockersEnabled();
        }

        /// <summary>
        /// Deactivation also releases the slot if it is held.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            TryReleaseSemaphore();
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// Every close releases the slot before the base close runs. CreateLocker calls this on
        /// success while still inside its try, which is why its finally later finds nothing to
        /// release.
        /// </summary>
        public override async Task Close(DialogResult dialogResult = DialogResult.None)
        {
            TryReleaseSemaphore();
            await base.Close(dialogResult);
        }

        /// <summary>
        /// Publishes StopOnboardingMessage on the UI thread before releasing the slot and closing
        /// with DialogResult.Cancel.
        /// </summary>
        public async Task Cancel()
        {
            await _eventAggregator.PublishOnUIThreadAsync(new StopOnboardingMessage());
            TryReleaseSemaphore();
            await Close(DialogResult.Cancel);
        }

        /// <summary>
        /// Releases only when the count is 0, because the maximum count is 1 and several of these
        /// paths can run for one creation. Anything that Release throws is swallowed.
        /// </summary>
        private void TryReleaseSemaphore()
        {
            try
            {
                if (_createSemaphore?.CurrentCount == 0)
                {
                    _createSemaphore?.Release();
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
