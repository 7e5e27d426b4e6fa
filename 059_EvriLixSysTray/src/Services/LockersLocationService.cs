/*
 * Moves the lockers folder to a new base location. It first copies the current lockers folder into
 * the new location. If the copy fails, it deletes the partial copy in the background and returns a
 * failed result. If it succeeds, it records the new location in settings, moves each tray locker
 * to its rewritten path, and then deletes the old folder in the background.
 */
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers;
using EvriLix.Core.Settings;
using EvriLix.Core.UserSession;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Services.FileOperation;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using System.Threading.Tasks;

namespace EvriLix.SysTray.Services
{
    public class LockersLocationService : ILockersLocationService
    {
        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IFileOperationService _fileOperationService;
        private readonly ICurrentUser _user;
        private readonly IMelranexLogger _logger;
        private readonly ISettingsManagerWrapper _settingsManagerWrapper;
        private readonly ITaskManager _taskManager;

        public LockersLocationService(ITrayLockerManager trayLockerManager, IFileOperationService fileOperationService, ICurrentUser user, IMelranexLogger logger, ISettingsManagerWrapper settingsManagerWrapper, ITaskManager taskManager)
        {
            _taskManager = taskManager;
            _settingsManagerWrapper = settingsManagerWrapper;
            _logger = logger;
            _user = user;
            _fileOperationService = fileOperationService;
            _trayLockerManager = trayLockerManager;
        }

        public async Task<FileOperationResult> ChangeLockersLocation(string newLocation)
        {
            string oldLocation = _settingsManagerWrapper.GetLockersLocation();
            string oldLockersFolderPath = _settingsManagerWrapper.GetLockersFolderPath();

            var result = await _fileOperationService.CopyLockers(oldLockersFolderPath, newLocation);

            if (!result.Success)
            {
                _logger.Error("Failed to change lockers location", result.Exception);

                _taskManager.RunInBackground(() =>
                {
                    // Cleanup targets the lockers subfolder that the copy would have created under
                    // the new location, not the new location itself.
                    IO.DeleteDirectory(IO.PathCombine(newLocation, PathConstants.LockersFolder), true);
                });

                // The failure result carries the copy exception's message and whether it was an
                // out-of-space error, rather than the exception itself.
                return new FileOperationResult()
                {
                    Success = false,
                    ExceptionMessage = result.Exception.Message,
                    IsNotEnoughSpaceError = ExceptionHelper.IsNotEnoughSpaceException(result.Exception)
                };
            }

            // Settings are updated before the lockers are moved, so the new location is already
            // stored while MoveLocker runs.
            _settingsManagerWrapper.SetLockersLocation(newLocation);
            _settingsManagerWrapper.SetCloudLockerPathForUser(_user.User.Id);

            Locker[] lockers = _trayLockerManager.Lockers;

            foreach (var locker in lockers)
            {
                // Replace swaps every occurrence of the old location inside the path. For example,
                // C:\Data\Lockers\Work with old C:\Data and new D:\Store becomes
                // D:\Store\Lockers\Work.
                await _trayLockerManager.MoveLocker(locker, locker.Path.Replace(oldLocation, newLocation));
            }

            _taskManager.RunInBackground(() =>
            {
                IO.DeleteDirectory(oldLockersFolderPath, true);
            });

            return new FileOperationResult()
            {
                Success = true
            };
        }
    }
}
