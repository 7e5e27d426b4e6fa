/*
 * Handles ConvertToLockerMessage events from the Caliburn event aggregator by turning a source
 * folder into a locker and reporting the attempt, failure or success to analytics. For a cloud
 * destination it first creates a new hidden directory under the default cloud locker path, keyed
 * by the current user's id and a fresh GUID, and puts the locker inside it. A local destination
 * uses the message's locker path as given. The conversion is delegated to ILockerInitializer, and
 * ILockerManager is queried only to build the success event.
 */
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.UserSession;
using EvriLix.Core.Wrappers;
using EvriLix.Data;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Services.Messages;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using EvriLix.SystemBase.Utils.Interfaces;
using static EvriLix.SystemBase.IO;

// ReSharper disable once CheckNamespace
namespace EvriLix.Services.LockerDialog.EventHandlers
{
    [AppScope(Scope.MainAppOnly)]
    public class LockerCreationEventHandler : IHandle<ConvertToLockerMessage>
    {
        private readonly ILockerInitializer _lockerInitializer;
        private readonly ILockerEventsWrapper _lockerEventsWrapper;
        private readonly CurrentUser _currentUser;
        private readonly ILockerManager _lockerManager;
        private readonly IFileSystemHelper _fileSystemHelper;
        /// <summary>
        /// Every analytics event sent by this handler is tagged with the ConvertToLocker source.
        /// </summary>
        private const LockerSource LOCKER_SOURCE = LockerSource.ConvertToLocker;

        public LockerCreationEventHandler(IEventAggregator eventAggregator,
            ILockerInitializer lockerInitializer,
            ILockerEventsWrapper lockerEventsWrapper,
            CurrentUser currentUser,
            ILockerManager lockerManager,
            IFileSystemHelper fileSystemHelper)
        {
            // Subscribing in the constructor means messages arrive as soon as the handler exists,
            // and they are handled on the thread that published them.
            eventAggregator.SubscribeOnPublishedThread(this);
            _fileSystemHelper = fileSystemHelper;
            _lockerInitializer = lockerInitializer;
            _lockerEventsWrapper = lockerEventsWrapper;
            _currentUser = currentUser;
            _lockerManager = lockerManager;
        }

        public async Task HandleAsync(ConvertToLockerMessage message, CancellationToken cancellationToken)
        {
            var lockerPath = message.LockerPath;
            var sourcePath = message.SourcePath;

            // Destinations other than Cloud and Local are ignored without any report.
            switch (message.LockerDestination)
            {
                case LockerDestinationEnum.Cloud:
                    lockerPath = CreateCloudLockerDirectory(message.LockerPath);
                    await ConvertLocker(lockerPath, sourcePath, ConvertToLockerType.Cloud);
                    break;
                case LockerDestinationEnum.Local:
                    await ConvertLocker(lockerPath, sourcePath, ConvertToLockerType.Local);
                    break;
            }
        }

        /// <summary>
        /// Builds DefaultCloudLockerPath\&lt;user id&gt;\&lt;new guid&gt;, creates it hidden, and
        /// returns it joined with the last segment of the requested path. For example, a requested
        /// path ending in Docs gives ...\&lt;user id&gt;\&lt;guid&gt;\Docs, and each call gets a
        /// new guid folder, so repeated conversions of one name land in separate folders.
        /// </summary>
        private string CreateCloudLockerDirectory(string lockerPath)
        {
            var lockerId = System.Guid.NewGuid();
            var directory = PathCombine(PathConstants.DefaultCloudLockerPath, _currentUser.User.Id.ToString(), lockerId.ToString());
            _fileSystemHelper.CreateHiddenDirectory(directory);
            return System.IO.Path.Combine(directory, GetFileName(lockerPath));
        }

        /// <summary>
        /// The attempt event is sent before converting. On a failed Result the error goes to
        /// analytics and the method returns without a success event; nothing is shown to the user
        /// here.
        /// </summary>
        private async Task ConvertLocker(string lockerPath, string sourcePath, ConvertToLockerType type)
        {
            _lockerEventsWrapper.SendLockerCreateAttemptToAnalytics(lockerPath, LOCKER_SOURCE);

            var result = await ConvertToLocker(lockerPath, sourcePath, type, LOCKER_SOURCE);
            if (!result.Success)
            {
                _lockerEventsWrapper.SendLockerCreateAppFailureToAnalytics(lockerPath, result.Error);
                return;
            }

            _lockerEventsWrapper.SendLockerCreateSuccessToAnalytics(GetCreatedLocker(result.Value), LOCKER_SOURCE);
        }

        private Task<Core.Functional.Result<string>> ConvertToLocker(string lockerPath, string sourcePath, ConvertToLockerType type, LockerSource source)
        {
            return _lockerInitializer.ConvertToLocker(lockerPath, sourcePath, type, source);
        }

        /// <summary>
        /// Looks the locker up by its extended container path; the success analytics event is built
        /// from the locker found.
        /// </summary>
        private Locker GetCreatedLocker(string path)
        {
            return _lockerManager.FindLocker(LockerContainerPath.Extended(path));
        }


    }
}
