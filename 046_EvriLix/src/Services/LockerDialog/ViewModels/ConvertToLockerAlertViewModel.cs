/*
 * Asks the user how to turn a source path into a locker: keep it in place, or create it under a
 * hidden per-user cloud folder. The path arrives earlier through a
 * PassConvertToLockerSourceMessage and is kept in _source, so Handle must run before either
 * convert action. Both actions hand the chosen path to the locker initializer with LockersOverview
 * as the source. They then close with cancelConvert false, while the plain Close reports true.
 */
using System;
using System.IO;

using Caliburn.Micro;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Enums;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using EvriLix.Services.LockerDialog.Messages;

namespace EvriLix.Services.LockerDialog.ViewModels
{
    [AppScope(scope: Scope.DialogScreen)]
    public class ConvertToLockerAlertViewModel : Screen, IHandle<PassConvertToLockerSourceMessage>
    {
        private readonly ILockerInitializer _lockerInitializer;
        private readonly IEventAggregator _eventAggregator;
        private readonly CurrentUser _currentUser;

        private string _source;

        public ConvertToLockerAlertViewModel(
            ILockerInitializer lockerInitializer,
            CurrentUser currentUser,
            IEventAggregator eventAggregator)
        {
            _lockerInitializer = lockerInitializer;
            _currentUser = currentUser;
            _eventAggregator = eventAggregator;
        }

        public void ConvertToCloud()
        {
            var guid = Guid.NewGuid();

            // Builds DefaultCloudLockerPath, then the user id, then a new guid, so each conversion
            // gets its own folder.
            var path = IO.PathCombine(new[]
            {
                PathConstants.DefaultCloudLockerPath,
                _currentUser.User.Id.ToString(),
                guid.ToString()
            });

            // Both branches end with the folder marked Hidden; the attribute is OR-ed in, so
            // attributes it already has are kept.
            if (!Directory.Exists(path))
            {
                var directoryInfo = Directory.CreateDirectory(path);
                directoryInfo.Attributes |= FileAttributes.Hidden;
            }
            else
            {
                var directoryInfo = new DirectoryInfo(path);
                directoryInfo.Attributes |= FileAttributes.Hidden;
            }

            // The locker keeps the source's file name but sits inside the new hidden folder.
            _lockerInitializer.CreateLocker(LockerSource.LockersOverview, Path.Combine(path, IO.GetFileName(_source)));
            Close(false);
        }

        public void ConvertToLocal()
        {
            _lockerInitializer.CreateLocker(LockerSource.LockersOverview, _source);
            Close(false);
        }

        public void Close()
        {
            Close(true);
        }

        private void Close(bool cancelConvert)
        {
            // Listeners learn from cancelConvert whether the user backed out (true) or a convert
            // action ran (false).
            _eventAggregator.PublishOnUIThread(new CloseDialogWindowMessage(typeof(ConvertToLockerAlertViewModel), cancelConvert));
            TryClose();
        }

        public void Handle(PassConvertToLockerSourceMessage message)
        {
            _source = message.SourcePath;
        }
    }
}
