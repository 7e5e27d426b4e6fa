/*
 * Tracks the single locker container the app works with and drives its mounting and unmounting.
 * The Initialize methods and LoadLocker pick a Locker from the ILockerManager and wrap its path in
 * a LockerContainer. Load then asks the cloud app to mount that container, records the decrypted
 * path, publishes a MountedLockerPathMessage and can navigate inside it. Unload and the
 * idle-unmount methods go through IMounterService. While a process still runs from the decrypted
 * path, a background loop retries the unmount until it succeeds or is cancelled. All of these
 * paths read and write _value, _locker, _idleUnmountTask and _cts.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Comparators;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Data;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Logging.Interfaces;
using EvriLix.Shell.Messages;
using EvriLix.SystemBase.Utils;
using static EvriLix.SystemBase.IO;

namespace EvriLix.Services
{
    /// <summary>
    /// Registered as a single instance; an UnauthenticatedMessage unloads the container and a
    /// LockBeginMessage starts an idle unmount attempt.
    /// </summary>
    [AppScope(Scope.SingleInstance, true)]
    public class CurrentContainer : ICurrentContainer,
        IHandle<UnauthenticatedMessage>,
        IHandle<LockBeginMessage>
    {
        private readonly INavigator _navigator;
        private readonly IEventAggregator _eventAggregator;
        private readonly IProcessStartService _processStartService;
        private readonly ICloudApp _cloudApp;
        private readonly IMounterService _mounterService;
        private readonly ILockerManager _lockerManager;
        private readonly IMelranexLogger _logger;
        /// <summary>
        /// The container in use; null means none is loaded, and Value throws in that case.
        /// </summary>
        private ILockerContainer _value;
        /// <summary>
        /// Cached manager record for _value; Unload and Initialize(container) clear it, and
        /// GetLocker and Load fall back to a lookup by path when it is null.
        /// </summary>
        private Locker _locker;
        /// <summary>
        /// Non-null while the retry loop runs, so TryUnmountIfIdle does not start a second loop.
        /// </summary>
        private Task _idleUnmountTask;
        /// <summary>
        /// Cancels the retry loop; the loop disposes it and sets it back to null when it ends.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// False when no locker is cached, since a null Type never equals Cloud.
        /// </summary>
        public bool IsCloudLocker => _locker?.Type == LockerType.Cloud;

        /// <summary>
        /// Set only by InitializeWithExisting and InitializeConvertToLocker.
        /// </summary>
        public string LaunchPath { get; private set; }
        /// <summary>
        /// Relative path inside the locker to open after the next successful Load; Load uses it
        /// once and then empties it.
        /// </summary>
        public string NavigationPathAfterLoad { get; set; }

        public CurrentContainer(
            IEventAggregator eventAggregator,
            INavigator navigator,
            IProcessStartService processStartService,
            ICloudApp cloudApp,
            ILockerManager lockerManager,
            IMounterService mounterService,
            IMelranexLogger logger)
        {
            _eventAggregator = eventAggregator;
            _navigator = navigator;
            _processStartService = processStartService;
            _processStartService = processStartService;
            _cloudApp = cloudApp;
            _lockerManager = lockerManager;
            _mounterService = mounterService;
            _logger = logger;
        }

        /// <summary>
        /// Returns the cached locker, otherwise looks it up by the container path without caching
        /// the result; lookup errors are logged and give null.
        /// </summary>
        public Locker GetLocker()
        {
            try
            {
                if (_locker != null)
                {
                    return _locker;
                }

                if (HasValue)
                {
                    var locker = _lockerManager.FindLocker(Value.Path);

                    if (locker != null)
                    {
                        return locker;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error("Failed to find mounted item: ", e);
            }

            return null;
        }

        /// <summary>
        /// Throws instead of returning null, so callers check HasValue first.
        /// </summary>
        public ILockerContainer Value
        {
            get
            {
                if (!HasValue)
                {
                    throw new InvalidOperationException(Strings.NoLockerLoaded);
                }

                return _value;
            }
        }

        public bool HasValue => _value != null;

        /// <summary>
        /// Uses the default locker from GetFirstLocker; if there is none, the state stays as it
        /// was, but the initialized message is still published.
        /// </summary>
        public Task InitializeDefault(LockerSource source)
        {
            InitializeWithGivenLocker();
            return _eventAggregator.PublishOnUIThreadAsync(new LockerInitializedFromSourceMessage(source));
        }

        /// <summary>
        /// _value is always replaced with a container for lockerPath, even when the manager has no
        /// locker there; in that case _locker keeps its earlier value.
        /// </summary>
        public Task InitializeWithExisting(string lockerPath, LockerSource source)
        {
            InitializeWithGivenLocker(lockerPath);
            _value = new LockerContainer(lockerPath);
            LaunchPath = lockerPath;
            return _eventAggregator.PublishOnUIThreadAsync(new LockerInitializedFromSourceMessage(source));
        }

        /// <summary>
        /// _locker takes the lookup result even when that is null; Load repeats the lookup later.
        /// </summary>
        public Task InitializeConvertToLocker(string lockerPath)
        {
            _locker = _lockerManager.FindLocker(lockerPath);
            _value = new LockerContainer(lockerPath);
            LaunchPath = lockerPath;
            return _eventAggregator.PublishOnUIThreadAsync(new LockerInitializedFromSourceMessage(LockerSource.Convert));
        }

        /// <summary>
        /// If the manager has no locker at lockerPath, Load runs on whatever container was already
        /// set; the load result is discarded.
        /// </summary>
        public async Task LoadLocker(string lockerPath)
        {
            InitializeWithGivenLocker(lockerPath);
            await Load();
        }

        /// <summary>
        /// With no path, the first locker from GetFirstLocker is used. A locker whose path no
        /// longer holds a locker container is removed from the manager but still becomes current.
        /// </summary>
        private void InitializeWithGivenLocker(string lockerPath = null)
        {
            var locker = string.IsNullOrWhiteSpace(lockerPath) ? GetFirstLocker() : _lockerManager.FindLocker(lockerPath);

            if (locker == null)
            {
                return;
            }

            _value = new LockerContainer(locker.Path);

            if (!_value.IsLocker)
            {
                _lockerManager.RemoveLocker(locker);
            }

            _locker = locker;
        }

        private Locker GetFirstLocker()
        {
            // Local lockers come first because false sorts before true; lockers of the same kind
            // are ordered by LockersComparer.
            var lockers = _lockerManager.Lockers.OrderBy(r => r.IsCloudLocker()).ThenBy(r => r, new LockersComparer());

            return lockers.FirstOrDefault();
        }

        /// <summary>
        /// Maps the navigator's current folder from under currentPath onto navigationRoot, or onto
        /// currentPath when navigationRoot is null. Returns null when the current folder does not
        /// start with currentPath or the remaining relative path is blank.
        /// </summary>
        private Folder GetNavigationPath(string currentPath, string navigationRoot = null)
        {
            if (string.IsNullOrWhiteSpace(_navigator.CurrentFolder?.Path) || !_navigator.CurrentFolder.Path.StartsWith(currentPath))
                return null;

            Folder folder = null;

            var relativePath = _navigator.CurrentFolder.Path.ReplaceRootPath(currentPath);
            if (!string.IsNullOrWhiteSpace(relativePath))
                folder = new Folder(PathCombine(navigationRoot ?? currentPath, relativePath));
            return folder;
        }

        /// <summary>
        /// Passing a container with the same path (case-insensitive) keeps the current container
        /// and its mounted state; any other container, including null, replaces it and clears the
        /// cached locker.
        /// </summary>
        public void Initialize(ILockerContainer container)
        {
            if (HasValue && container != null && _value.Path.EqualsIgnoringCase(container.Path))
            {
                return;
            }

            _value = container;
            _locker = null;
        }

        /// <summary>
        /// Failures come back as Fail with a LockerLoadResult code, and exceptions are caught and
        /// mapped to codes.
        /// </summary>
        public async Task<Result<LockerLoadResult>> Load(LockerSource? loadSource = null)
        {
            if (!HasValue)
            {
                return Result.Fail(string.Empty, LockerLoadResult.ErrorLock);
            }

            // A container whose file is missing fails with the same ErrorLock code as no container
            // at all.
            if (!_value.Exists())
            {
                return Result.Fail(string.Empty, LockerLoadResult.ErrorLock);
            }

            try
            {
                var result = await _cloudApp.TryLoadLocker(Value.Path);
                // A failure with no error text is retried once; a second failure, or a first one
                // that has text, is reported as ErrorGateway.
                if (!result.Success)
                {
                    if (string.IsNullOrEmpty(result.Error))
                    {
                        result = await _cloudApp.TryLoadLocker(Value.Path);
                    }
                    if (!result.Success)
                    {
                        return Result.Fail(result.Error, LockerLoadResult.ErrorGateway);
                    }
                }

                // Fills the cache when an earlier step left it empty, for example after
                // Initialize(container).
                if (_locker == null && _value != null)
                {
                    _locker = _lockerManager.FindLocker(Value.Path);
                }

                var response = result.Value;
                if (response.LoadResult != LockerLoadResult.Success)
                {
                    // Bad content removes the locker record by path before the failure is
                    // returned.
                    if (response.LoadResult == LockerLoadResult.ErrorBadLockerContent)
                    {
                        _lockerManager.RemoveLocker(Value.Path);
                    }
                    return Result.Fail(response.ErrorMessage, response.LoadResult);
                }

                // Set before the message is published, so its receivers see the mounted state and
                // the decrypted path.
                _value.IsMounted = true;
                _value.DecryptedPath = response.DecryptedPath;

                var navigationPath = new Folder(_value.DecryptedPath);

                //Rare case if file was renamed
                if (navigationPath.Path != _value?.DecryptedPath)
                {
                    return Result.Fail(string.Empty, LockerLoadResult.Success);
                }

                // Publishes a fresh lookup of the locker, not the cached _locker.
                await _eventAggregator.PublishOnUIThreadAsync(new MountedLockerPathMessage(_lockerManager.FindLocker(Value.Path), _value));

                // A renamed locker shows its NewName without the container extension.
                SetLockerVisibleName(_value);

                if (!string.IsNullOrWhiteSpace(NavigationPathAfterLoad))
                {
                    // One leading backslash is stripped so the value is joined under the decrypted
                    // root, for example "\Docs\a" becomes "Docs\a".
                    const string backslash = @"\";
                    NavigationPathAfterLoad = NavigationPathAfterLoad.StartsWith(backslash)
                        ? NavigationPathAfterLoad.Substring(1)
                        : NavigationPathAfterLoad;

                    // Opens the decrypted root, titled with the container name, and targets the
                    // requested subfolder inside it.
                    _navigator.Navigate(navigationPath, _value.Name,
                        new Folder(PathCombine(navigationPath.Path, NavigationPathAfterLoad)));

                    NavigationPathAfterLoad = string.Empty;
                }

                return Result.Ok(LockerLoadResult.Success);
            }
            catch (FileNotFoundException e)
            {
                // A FileNotFoundException maps to ErrorContainerAlreadyMounted; any other
                // exception maps to ErrorFileSystemOperationFailure.
                _logger.Error("Failed to mount locker container", e);
                return Result.Fail(string.Empty, LockerLoadResult.ErrorContainerAlreadyMounted);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to mount locker container", e);
                return Result.Fail(string.Empty, LockerLoadResult.ErrorFileSystemOperationFailure);
            }
        }

        private void SetLockerVisibleName(ILockerContainer lockerContainer)
        {
            var locker = _lockerManager.FindLocker(lockerContainer.Path);
            if (locker != null && !string.IsNullOrWhiteSpace(locker.NewName))
            {
                lockerContainer.UpdateName(LockerContainerPath.Unextended(locker.NewName));
            }
        }

        /// <summary>
        /// Clears the cached locker even when there is nothing to unmount. Unmount errors are only
        /// logged, and _value is cleared either way.
        /// </summary>
        public async Task Unload()
        {
            _locker = null;

            if (!HasValue)
                return;

            if (string.IsNullOrEmpty(_value.Path))
                return;

            try
            {
                await _mounterService.Unmount(_value.Path);
            }
            catch (Exception e)
            {
                _logger.Error("Error unloading locker", e);
            }

            _value = null;
        }

        /// <summary>
        /// Waits LockedLockerUnmountAttemptDelay between checks; once no process runs from the
        /// decrypted path, it unmounts and stops. An unmount error is logged and the loop waits
        /// again. Afterwards it clears the task and token source so a later TryUnmountIfIdle can
        /// start a new loop.
        /// </summary>
        private async Task TryUnmount()
        {
            do
            {
                await Task.Delay(Constants.LockedLockerUnmountAttemptDelay);
                // Checked after the delay, so a cancellation made during the wait skips the
                // unmount.
                if (IsUnmountCancelled()) break;

                var anyRunning = _processStartService.AnyRunning(_value?.DecryptedPath);
                if (!anyRunning)
                {
                    try
                    {
                        await _mounterService.Unmount(_value?.Path);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error while unmounting inactive locker", e);
                        // The continue goes to the while condition, so cancellation is checked
                        // before the next delay.
                        continue;
                    }

                    break;
                }
            } while (!IsUnmountCancelled());

            _idleUnmountTask = null;
            _cts?.Dispose();
            _cts = null;
        }

        /// <summary>
        /// Does nothing while a loop runs. Unmounts at once if no process uses the decrypted path;
        /// otherwise, or if that unmount throws, it starts the retry loop.
        /// </summary>
        public async Task TryUnmountIfIdle()
        {
            if (_idleUnmountTask != null) return;

            var anyRunning = _processStartService.AnyRunning(_value?.DecryptedPath);
            if (anyRunning)
            {
                StartUnmountIdleLoop();
                
                return;
            }

            try
            {
                await _mounterService.Unmount(_value?.Path);
            }
            catch (Exception e)
            {
                _logger.Error("Error while unmounting inactive locker.", e);
                StartUnmountIdleLoop();
                return;
            }
        }

        /// <summary>
        /// The token passed to Task.Run only stops a start that has not happened yet; the running
        /// loop polls _cts itself.
        /// </summary>
        private void StartUnmountIdleLoop()
        {
            _cts = new CancellationTokenSource();
            _idleUnmountTask = Task.Run(TryUnmount, _cts.Token);
        }

        /// <summary>
        /// Only requests cancellation; the loop notices after its current delay or unmount attempt
        /// and cleans up by itself.
        /// </summary>
        public void CancelTryUnmountIfIdle()
        {
            if (_idleUnmountTask == null)
            {
                return;
            }

            _cts?.Cancel();
        }

        public Task HandleAsync(UnauthenticatedMessage message, CancellationToken cancellationToken)
        {
            return Unload();
        }

        public Task HandleAsync(LockBeginMessage message, CancellationToken cancellationToken)
        {
            return TryUnmountIfIdle();
        }

        private bool IsUnmountCancelled()
        {
            // A missing token source counts as cancelled, so the loop stops when _cts is null.
            return _cts?.Token.IsCancellationRequested ?? true;
        }
    }
}
