/*
 * Starts converting a folder into a locker according to the user's stored locker destination
 * setting. With the setting at Ask it opens the conversion dialog. Any other value is packed with
 * both paths into a ConvertToLockerMessage and published on the UI thread through the event
 * aggregator to whichever handler subscribes.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using JetBrains.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Enums;
using EvriLix.Services.Messages;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services
{
    [AppScope(Scope.SharedInstance, true, AppUsing.PrimaryApp)]
    public class LockerConvertManager: ILockerConvertManager
    {
        #region Private Fields
        [NotNull]
        private readonly IUserSettingsManager _userSettingsManager;
        [NotNull]
        private readonly ILockerDialogService _lockerDialogService;
        [NotNull]
        private readonly IEventAggregator _eventAggregator;
        #endregion

        #region Constructor
        public LockerConvertManager([NotNull] IUserSettingsManager userSettingsManager, [NotNull] ILockerDialogService lockerDialogService, [NotNull] IEventAggregator eventAggregator)
        {
            _userSettingsManager = userSettingsManager;
            _lockerDialogService = lockerDialogService;
            _eventAggregator = eventAggregator;
        }
        #endregion
        
        #region Implementation
        public Task InitFolderToLockerConversion(string sourcePath, string newContainerPath)
        {
            // The setting is read here and again below; the message carries the value from the
            // second read.
            if (_userSettingsManager.GetLockerDestinationOption().Equals(LockerDestinationEnum.Ask))
            {
                // The dialog takes the new container path first and the source path second, the
                // reverse of this method's parameters.
                return _lockerDialogService.ShowConvertToLockerDialog(newContainerPath, sourcePath);
            }

            ConvertToLockerMessage convertToLockerMessage = new ConvertToLockerMessage(
                _userSettingsManager.GetLockerDestinationOption(),
                newContainerPath, 
                sourcePath);

            return _eventAggregator.PublishOnUIThreadAsync(convertToLockerMessage);
        }
        #endregion
    }
}
