/*
 * Backs the dialog that converts an existing locker between cloud and local storage. The locker's
 * current type, read once into IsCloudLocker, decides the header texts and the direction of
 * conversion. LockerLocation starts at the default locker path, which is the target for a
 * cloud-to-local move. ConvertLocker works out the target folder, validates the locker's name
 * there, creates a hidden folder when moving to the cloud, and hands the locker and destination to
 * ICloudApp. The dialog then closes whether the request was handed off, validation failed or an
 * exception was caught.
 */
using System;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Settings;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using EvriLix.Data.Languages;
using System.Threading.Tasks;
using EvriLix.Application.Utils;
using EvriLix.Services.LockerDialog.ViewModels;
using EvriLix.SystemBase.Utils;
using EvriLix.SystemBase.Utils.Interfaces;

// ReSharper disable once CheckNamespace
namespace EvriLix.Services.LockerDialog.ViewModels
{
    [AppScope(Scope.MainAppOnly)]
    public class ConvertLockerTypeViewModel : BrowsableLockerDialogViewModel
    {
        private readonly IMessageDialogService _messageDialogService;
        private readonly ICloudApp _cloudApp;
        private readonly IFileSystemHelper _fileSystemHelper;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// The locker being converted, injected at construction; its id, type and container name
        /// drive the paths and the validation.
        /// </summary>
        private readonly Locker _lockerToConvert;
        private string _titleText;
        private string _subtitleText;
        private bool _isBusy;
        private bool _isCloudLocker;

        public string TitleText
        {
            get => _titleText;
            set => Set(ref _titleText, value);
        }
        
        public string SubtitleText
        {
            get => _subtitleText;
            set => Set(ref _subtitleText, value);
        }
        
        public bool IsBusy
        {
            get => _isBusy;
            set => Set(ref _isBusy, value);
        }

        public bool IsCloudLocker
        {
            get => _isCloudLocker;
            set => Set(ref _isCloudLocker, value);
        }

        /// <summary>
        /// True exactly when the locker is currently a cloud locker, that is, when it is being
        /// moved to local storage and a local folder is the destination.
        /// </summary>
        public override bool LocalDestination => IsCloudLocker;

        public ConvertLockerTypeViewModel(IFileDialogService fileDialogService,
            IMessageDialogService messageDialogService,
            ICloudApp cloudApp,
            IDialogService dialogService,
            IFileSystemHelper fileSystemHelper,
            IMelranexLogger logger,
            Locker locker)
        : base(dialogService, fileDialogService, messageDialogService)
        {
            _logger = logger;
            _fileSystemHelper = fileSystemHelper;
            _messageDialogService = messageDialogService;
            _cloudApp = cloudApp;
            _lockerToConvert = locker;
            InitializeProperties();
        }

        public override DialogType DialogType => DialogType.ConvertLockerType;

        public async Task ConvertLocker()
        {
            // A call made while another is running returns at once, so a double click does not
            // start a second conversion.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // The target is the opposite of the current type. A local locker (IsCloudLocker
                // false) goes to CloudLockerPath\<locker id>, while a cloud locker goes to
                // LockerLocation, the default locker path unless changed.
                var lockerPath = !IsCloudLocker
                    ? System.IO.Path.Combine(SettingsManager.CloudLockerPath, _lockerToConvert.LockerId.ToString())
                    : LockerLocation;
                if (!ValidateLockerName(lockerPath, _lockerToConvert.Type))
                {
                    return;
                }
                
                //create folder to store locker if direction is cloud
                if (!IsCloudLocker)
                {
                    // Only the cloud-bound target needs creating, because the per-locker folder
                    // under CloudLockerPath is new; a local target is an existing chosen folder.
                    _fileSystemHelper.CreateHiddenDirectory(lockerPath);
                }
                
                // The container name is appended with a hand-written backslash; for lockerPath
                // C:\L the destination is C:\L\ followed by the container name.
                var destinationPath = lockerPath + "\\" + _lockerToConvert.ContainerName();
                _cloudApp.ConvertLocker(_lockerToConvert, destinationPath);
            }
            catch (Exception exception)
            {
                _logger.Error("Convert locker failed.", exception, MelranexLoggerScope.Persistent);
                _messageDialogService.ShowErrorMessage(Strings.ConvertLockerFailedTryAgain);
            }
            finally
            {
                // Runs on every outcome, including a failed name check whose warning the user has
                // just seen, so any retry needs the dialog to be opened again.
                IsBusy = false;
                await Close();
            }
        }

        private bool ValidateLockerName(string lockerPath, LockerType lockerType)
        {
            var errorText = GetErrorText(lockerPath, lockerType);
            if (!string.IsNullOrWhiteSpace(errorText))
            {
                _messageDialogService.ShowWarningMessage(errorText, Strings.EvriLixTitle);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the validator's error for the locker's own container name at the target path, or
        /// an empty string when it passes. ValidateLockerName also treats whitespace-only text as a
        /// pass.
        /// </summary>
        private string GetErrorText(string lockerPath, LockerType lockerType)
        {
            var lockerNameValidationResult = LockerNameValidator.ValidateNewLockerName(_lockerToConvert.ContainerName(), lockerPath, lockerType);
            if (!lockerNameValidationResult.Success)
            {
                return lockerNameValidationResult.Error;
            }

            return string.Empty;
        }

        /// <summary>
        /// Called from the constructor, so the texts are fixed at creation. The header is formatted
        /// with the locker's unextended name and describes a move to the opposite type.
        /// </summary>
        private void InitializeProperties()
        {
            LockerLocation = PathConstants.DefaultLockerPath;
            IsCloudLocker = _lockerToConvert.IsCloudLocker();
            TitleText = string.Format(IsCloudLocker ? Strings.ConvertToLocalHeader : Strings.ConvertToCloudHeader, _lockerToConvert.NameUnextended());
            SubtitleText = IsCloudLocker ? Strings.ConvertToLocalSubHeader : Strings.ConvertToCloudSubHeader;
        }
    }
}
