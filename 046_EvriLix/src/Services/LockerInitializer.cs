/*
 * Opens and creates lockers, makes them the current container, and answers OpenLockerMessage
 * events. Opening takes a path from a folder dialog or a message and validates it. An unavailable
 * local locker is shown in a dialog, and a valid one is sent to the window manager as an open
 * command. Local and cloud creation validate the path, run the creation and set the current
 * container to a LockerContainer at the created path. They then publish
 * LockerInitializedFromSourceMessage followed by ContainerReadyForInitializationMessage.
 * Conversion follows the same order, but its own step sets the container. Failures end as error
 * dialogs and failed results or false, not as exceptions to the caller.
 */
using Caliburn.Micro;
using EvriLix.Application.Interfaces;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Settings;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Exceptions;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Logging.Enums;
using EvriLix.Services.LockerRestoration;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using System;
using System.Threading.Tasks;
using ILockerCreationService = EvriLix.Data.Client.Contracts.ILockerCreationService;
using OpenLockerMessage = EvriLix.Data.Client.Messages.OpenLockerMessage;

namespace EvriLix.Services
{
    [AppScope(Scope.Singleton, true, AppUsing.MelranexApp)]
    public class LockerInitializer :
        ILockerInitializer,
        IHandle<OpenLockerMessage>
    {
        private readonly Data.Client.Contracts.ICurrentContainer _currentContainer;
        private readonly IEventAggregator _eventAggregator;
        private readonly Data.Client.Contracts.IFileDialogService _fileDialogService;
        private readonly IApplicationWindowManager _applicationWindowManager;
        private readonly EvriLix.Data.Client.Contracts.Windows.IMessageDialogService _messageDialogService;
        private readonly ILockerCreationService _lockerCreationService;
        private readonly Data.Lockers.ILockerManager _lockerManager;
        private readonly Logging.Interfaces.IMelranexLogger _logger;
        private readonly ILockerCreateService _lockerCreateService;
        private readonly Data.Client.Contracts.Windows.ILockerDialogService _lockerDialogService;
        private readonly ILockerRestorationService _lockerRestorationService;

        public LockerInitializer(
            Data.Client.Contracts.ICurrentContainer currentContainer,
            IEventAggregator eventAggregator,
            Data.Client.Contracts.IFileDialogService fileDialogService,
            IApplicationWindowManager applicationWindowManager,
            EvriLix.Data.Client.Contracts.Windows.IMessageDialogService messageDialogService,
            ILockerCreationService lockerCreationService,
            Data.Lockers.ILockerManager lockerManager,
            ILockerCreateService lockerCreateService,
            Logging.Interfaces.IMelranexLogger logger,
            Data.Client.Contracts.Windows.ILockerDialogService lockerDialogService,
            ILockerRestorationService lockerRestorationService)
        {
            _lockerCreateService = lockerCreateService;
            _logger = logger;
            _currentContainer = currentContainer;
            _eventAggregator = eventAggregator;
            _fileDialogService = fileDialogService;
            _applicationWindowManager = applicationWindowManager;
            _messageDialogService = messageDialogService;
            _lockerCreationService = lockerCreationService;
            _lockerManager = lockerManager;
            _lockerDialogService = lockerDialogService;
            _lockerRestorationService = lockerRestorationService;
        }
        /// <summary>
        /// Starts the dialog at the lockers folder and warns when the chosen folder is not a
        /// locker. It returns true once opening was attempted, even if that attempt failed, because
        /// the overload below discards the result.
        /// </summary>
        public async Task<bool> OpenLocker()
        {
            Core.Functional.Option<string> path = _fileDialogService.GetFolder(
                Strings.ChooseLockerToOpen,
                Strings.SelectLocker,
                true,
                SettingsManager.GetLockersFolderPath());

            if (!path.HasValue)
            {
                return false;
            }

            if (!path.Value.IsLocker())
            {
                _messageDialogService.ShowWarningMessage(Strings.SelectionIncludesRegularFolder, Strings.EvriLixTitle);
                return false;
            }

            await OpenLocker(path.Value, LockerSource.Menu);

            return true;
        }

        public Task<Result<LockerCreateResult>> CreateLocalLocker(string lockerPath, LockerSource source)
        {
            // The local locker's path is validated before creation is attempted.
            return CreateAndInitializeLocker(() => _lockerCreateService.CreateLocalLocker(lockerPath), lockerPath, source);
        }

        public Task<Result<LockerCreateResult>> CreateCloudLocker(string lockerName, LockerSource source)
        {
            // Passing a null path makes CreateAndInitializeLocker skip path validation; the cloud
            // locker's path comes from the creation result instead.
            return CreateAndInitializeLocker(() => _lockerCreateService.CreateCloudLocker(lockerName), null, source);
        }

        public Task<Result<string>> ConvertToLocker(string lockerPath, string sourcePath, ConvertToLockerType type, LockerSource source)
        {
            // Runs through CreateLocker, whose action converts the folder and also sets the
            // current container.
            return CreateLocker(() => InitializeAndConvertToLocker(lockerPath, sourcePath, type), lockerPath, source);
        }

        public async Task OpenLocker(string lockerPath, LockerSource source)
        {
            // Discards InitializeLocker's success flag; callers needing it use
            // OpenLockerWithResult.
            await InitializeLocker(lockerPath, source);
        }

        public async Task<bool> OpenLockerWithResult(Locker locker)
        {
            // Always tags the open with OlderVersionPromotion as its source, whatever the caller,
            // and returns whether the open command ran.
            return await InitializeLocker(locker.Path, LockerSource.OlderVersionPromotion);
        }

        /// <summary>
        /// Unlike CreateAndInitializeLocker, it validates the path unconditionally and does not set
        /// the container itself, leaving that to the action. The two messages are published only
        /// after the action finishes without throwing.
        /// </summary>
        private async Task<Result<string>> CreateLocker(Func<Task<string>> createAction, string lockerPath, LockerSource source)
        {
            try
            {
                ValidateLockerPathForCreation(lockerPath);
                var createdPath = await createAction.Invoke();

                await _eventAggregator.PublishOnUIThreadAsync(new LockerInitializedFromSourceMessage(source));
                await _eventAggregator.PublishOnUIThreadAsync(new ContainerReadyForInitializationMessage());

                return Result.Ok(createdPath);
            }
            catch (LockerAlreadyExistsException)
            {
                _messageDialogService.ShowErrorMessage(Strings.LockerWithThisNameAlreadyExists);
                return Result.Fail<string>(Strings.LockerWithThisNameAlreadyExists);
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowErrorMessage(Strings.CouldNotCreateLocker);
                _logger.Error("Failed creating locker", ex);
                return Result.Fail<string>(Strings.CouldNotCreateLocker);
            }
        }

        private async Task<Result<LockerCreateResult>> CreateAndInitializeLocker(
            Func<Task<Result<LockerCreateResult>>> createAction,
            string lockerPath, LockerSource source)
        {
            try
            {
                if (!string.IsNullOrEmpty(lockerPath))
                {
                    ValidateLockerPathForCreation(lockerPath);
                }

                // A creation result marked unsuccessful is returned unchanged, with no dialog, no
                // container change and no messages.
                Result<LockerCreateResult> creationResult = await createAction();
                if (!creationResult.Success)
                {
                    return creationResult;
                }

                // The container is built from the path in the creation result, not lockerPath,
                // which is null for cloud lockers.
                var container = new LockerContainer(creationResult.Value.Path);

                // The current container is set before either message is published, and the source
                // message always precedes the ready message.
                _currentContainer.Initialize(container);

                await _eventAggregator.PublishOnUIThreadAsync(new LockerInitializedFromSourceMessage(source));

                await _eventAggregator.PublishOnUIThreadAsync(new ContainerReadyForInitializationMessage());

                return creationResult;
            }
            catch (LockerAlreadyExistsException)
            {
                _messageDialogService.ShowErrorMessage(Strings.LockerWithThisNameAlreadyExists);
                return Result.Fail<LockerCreateResult>(Strings.LockerWithThisNameAlreadyExists);
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowErrorMessage(Strings.CouldNotCreateLocker);
                _logger.Error("Failed creating locker", ex);
                return Result.Fail<LockerCreateResult>(Strings.CouldNotCreateLocker);
            }
        }

        private async Task<string> InitializeAndConvertToLocker(
            string lockerPath,
            string sourcePath,
            ConvertToLockerType type)
        {
            string convertedLockerPath = await _lockerCreationService.ConvertToLocker(lockerPath, sourcePath, type);

            // When the conversion returns null, the requested lockerPath is used as the created
            // path.
            string createdLockerPath = convertedLockerPath ?? lockerPath;

            // If this initialization throws, CreateLocker catches it and neither message is
            // published.
            await _currentContainer.InitializeConvertToLocker(createdLockerPath);

            return createdLockerPath;
        }

        private async Task<bool> InitializeLocker(string lockerPath, LockerSource source)
        {
            try
            {
                // The open action is built up front but only executed once validation returns
                // Valid.
                LockerInitializationAction action = new LockerInitializationAction(LockerAction.Open, lockerPath, source);

                PathValidationResult validationResult = LockerContainerValidation.PathValidForOpening(lockerPath);

                if (validationResult == PathValidationResult.Unavailable)
                {
                    // For an unavailable path, an unknown or cloud locker returns false silently.
                    // A known local locker is marked Unavailable and shown in the unavailable
                    // dialog.
                    Locker locker = _lockerManager.FindLocker(lockerPath);

                    if (locker == null || locker.IsCloudLocker())
                    {
                        return false;
                    }

                    locker.SyncStatus = LockerStatus.Unavailable;
                    await _lockerDialogService.ShowLockerUnavailableDialog(locker);
                    return false;
                }

                // Any remaining non-Valid result returns false without a message.
                if (validationResult != PathValidationResult.Valid)
                {
                    return false;
                }

                // Opening is delegated to the window manager; true only means the command
                // completed without throwing.
                await _applicationWindowManager.ExecuteCommand(action);

                return true;
            }
            catch (Exception ex)
            {
                // Failures show the exception message in a dialog, are logged and return false, so
                // callers never see the exception.
                _messageDialogService.ShowErrorMessage(string.Format(Strings.FailedLockerInitialization, ex.Message));
                _logger.Error("Failed initializing locker", ex);
                return false;
            }
        }

        private static void ValidateLockerPathForCreation(string lockerPath)
        {
            // The existence check runs first, so a path holding a locker always raises
            // LockerAlreadyExistsException, even if creation validation would also fail. The
            // ArgumentException carries the validation result's name as its parameter name.
            if (CheckLockerExists(lockerPath))
            {
                throw new LockerAlreadyExistsException();
            }

            PathValidationResult validationCreation = LockerContainerValidation.PathValidForLockerCreation(lockerPath);
            if (validationCreation != PathValidationResult.Valid)
            {
                throw new ArgumentException(Strings.InvalidLaunchArgsError, validationCreation.ToString());
            }
        }

        private static bool CheckLockerExists(string lockerPath)
        {
            var validationContainer = new LockerContainer(lockerPath);
            // A plain folder at the path does not count; both existence and being a locker are
            // required.
            return validationContainer.Exists() && validationContainer.IsLocker;
        }

        public async Task HandleAsync(OpenLockerMessage message, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                // Precedence: a given locker is opened with the message's source; otherwise
                // RestoreConfig triggers config restoration; otherwise the interactive dialog flow
                // runs.
                if (message.Locker != null)
                {
                    await InitializeLocker(message.Locker.Path, message.Source);
                    return;
                }

                if (message.RestoreConfig)
                {
                    await _lockerRestorationService.RestoreConfig();
                    return;
                }

                OpenLocker();
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            catch (Exception ex)
            {
                _messageDialogService.ShowErrorMessage(ex.Message);
            }
        }
    }
}
