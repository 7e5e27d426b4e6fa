/*
 * Prepares and opens the manage-access dialog for either the current container or a recently used
 * locker. ManageAccess decides the target, publishes ExportPathMessage and
 * ExportedContainerShareListMessage describing it, closes any active popup and then asks the
 * dialog service to show the dialog. Null payloads in both messages mean the current container is
 * the target; otherwise the locker and its shared-user list come from the cloud app.
 */
using EvriLix.Data.Client.Contracts.Windows;
namespace EvriLix.UserAccess.Helpers
{
    using System;

    using Caliburn.Micro;

    using EvriLix.Application.Abstract;
    using EvriLix.Application.Messages;
    using EvriLix.Core.Contracts;
    using EvriLix.Data;
    using EvriLix.Data.Languages;
    using EvriLix.FileSystem.Structure.Locker;
    using EvriLix.Logging;
    using EvriLix.Logging.Interfaces;
    using EvriLix.Popup.Messages;
    using EvriLix.Services;
    using EvriLix.SystemBase.Utils;
    using EvriLix.UserAccess.Messages;

    [AppScope(Scope.Singleton)]
    public class AccessListHelper
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly CurrentContainer _currentContainer;
        private readonly ILockerDialogService _lockerDialogService;
        private readonly IMessageDialogService _messageDialogService;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly ICloudApp _cloudApp;

        public AccessListHelper(IEventAggregator eventAggregator,
            ILockerDialogService lockerDialogService,
            CurrentContainer currentContainer,
            IMessageDialogService messageDialogService,
            ICloudApp cloudApp)
        {
            _eventAggregator = eventAggregator;
            _lockerDialogService = lockerDialogService;
            _currentContainer = currentContainer;
            _messageDialogService = messageDialogService;
            _cloudApp = cloudApp;
        }

        /// <summary>
        /// async void: every exception, including one from the cloud lookup, is caught here, shown
        /// as a warning and logged, and in that case the dialog is not opened.
        /// </summary>
        public async void ManageAccess(Recent recentLocker = null)
        {
            try
            {
                // A missing recent locker, or one whose path equals the open container's path, is
                // treated as the current container, so no lookup is made.
                if (recentLocker == null || (_currentContainer.HasValue && _currentContainer.Value.Path.Equals(recentLocker.Path)))
                {
                    _eventAggregator.PublishOnUIThread(new ExportPathMessage(null));
                    _eventAggregator.PublishOnUIThread(new ExportedContainerShareListMessage(null));
                }
                else
                {
                    var result = await _cloudApp.GetLockerWithAccess(recentLocker.Path);
                    var locker = new LockerContainer(result.Value.LockerInfo);
                    _eventAggregator.PublishOnUIThread(new ExportPathMessage(locker));
                    _eventAggregator.PublishOnUIThread(new ExportedContainerShareListMessage(result.Value.SharedUsers));
                }
                // Both messages are published before the dialog is shown, so their handlers
                // receive the target first.
                _eventAggregator.PublishOnUIThread(new CloseActivePopupMessage());
                _lockerDialogService.ShowManageAccessDialog();
            }
            catch (Exception e)
            {
                _messageDialogService.ShowWarningMessage(e.Message, Strings.EvriLixTitle);
                _logger.Error("Failed to manage access", e);
            }
        }
    }
}
