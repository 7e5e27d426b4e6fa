/*
 * Mounts encrypted locker containers as decrypted folders and unmounts them again, keeping the
 * mount registry, the tray's locker list and file system change listeners in step with each mount.
 * Mount and UnsafeMountNoFilenameEncryption pick a mount folder, call CryptFS through the arbiter
 * proxy, attach a LockerFolderUpdateListener and register the container; a failed first attempt is
 * cleaned up and retried once. Mounting, the unmount paths and UnmountAll share one SemaphoreSlim,
 * so only one of them changes mount state at a time. UnmountAllInactive runs as a background loop
 * that unmounts inactive lockers one by one until StopUnmounting sets its stop flag or no
 * inactive, unused locker is left.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Core.LockerConfig;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Events;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Events.Cloud;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.FileSystem.Mounter.Arbiter;
using EvriLix.FileSystem.Mounter.Interfaces;
using EvriLix.FileSystem.Shared;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase;
using static EvriLix.SystemBase.IO;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Mounter
{
    [AppScope(Scope.Tray)]
    public class Mounter : IMounter, IDisposable
    {
        private readonly IProcessStartService _processStartService;
        private readonly ICloudService _cloudService;

        /// <summary>
        /// Optional callbacks that IsLockerInUse awaits with a locker's decrypted path; while
        /// unset, that check counts as not busy.
        /// </summary>
        public Func<string, Task<bool>> IsAnyClipboardItems { get; set; }
        public Func<string, Task<bool>> IsBusyInAnotherApp { get; set; }

        private readonly ITrayLockerManager _trayLockerManager;
        private readonly IFileSystemArbiter _arbiter;
        private readonly IMediator _mediator;
        private readonly ILockerDirivFilesHandler _lockerDirivFilesHandler;
        private readonly ILockerMountInfoManager _lockerMountInfoManager;
        private readonly IMelranexLogger _logger;
        private readonly IFileSystemNotificationService _fileSystemNotificationService;

        // this nasty semaphore is used in mount retry logic because we might deadlock 
        // when trying to unmount a failed mount if invoked in the same thread. 
        private SemaphoreSlim _mountingSemaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Wraps the arbiter and is passed to every CryptFS mount call; Dispose keeps it reachable
        /// and then disposes it.
        /// </summary>
        private CryptFSArbiterProxy _fsArbiterProxy;

        /// <summary>
        /// Set while UnmountAllInactive is running, so a second call that finds it set returns at
        /// once.
        /// </summary>
        private bool _isUnmounting;
        /// <summary>
        /// Set by StopUnmounting and read once per loop pass in UnmountAllInactive, which clears it
        /// again on start and on exit.
        /// </summary>
        private bool _isStopUnmounting;

        private readonly IFileSystemManager _fileSystemManager;

        public Mounter(
            IProcessStartService processStartService,
            EvriLixFSArbiter fsArbiter,
            ITrayLockerManager trayLockerManager,
            ICloudService cloudService,
            IMediator mediator,
            ILockerDirivFilesHandler lockerDirivFilesHandler,
            ILockerMountInfoManager lockerMountInfoManager,
            IMelranexLogger logger,
            IFileSystemNotificationService fileSystemNotificationService,
            IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
            _processStartService = processStartService;
            _cloudService = cloudService;
            _trayLockerManager = trayLockerManager;
            _arbiter = fsArbiter;
            _fsArbiterProxy = new CryptFSArbiterProxy(fsArbiter);
            _mediator = mediator;
            _lockerDirivFilesHandler = lockerDirivFilesHandler;
            _lockerMountInfoManager = lockerMountInfoManager;
            _logger = logger;
            _fileSystemNotificationService = fileSystemNotificationService;
        }

        public async Task<LockerLoadResult> Mount(ILockerContainer lockerContainer, ContainerAccess containerAccess, bool mountRetry = false)
        {
            // The semaphore is released in the finally block before the retry below, because
            // SemaphoreSlim is not reentrant and the recursive call waits on it again.
            await _mountingSemaphore.WaitAsync();

            var result = LockerLoadResult.Ok;
            var mountPoint = string.Empty;

            try
            {
                _logger.Info($"Mounting locker `{containerAccess.Locker.LockerId}` (retry: {mountRetry})...");

                // When the registry already holds a container with this path, no new mount,
                // listener or tray entry is made; only the existing decrypted path is copied.
                if (!_lockerMountInfoManager.IsMounted(lockerContainer.Path, out var alreadyMountedContainer))
                {
                    mountPoint = GetMountLocation(lockerContainer.Name);

                    // A failed repair shows an error message but does not stop the mount; only an
                    // exception ends the attempt.
                    var fixDirivFilesResponse = await _lockerDirivFilesHandler.FixDirivFiles(lockerContainer.EncryptedPath, containerAccess.Keys.VolumeKey);
                    if (!fixDirivFilesResponse.Success)
                    {
                        // Show error message if fixing the files failed
                        _cloudService.DoShowErrorMessage(Strings.LockersFailedToLoadProperlyMessage);
                    }

                    // If this throws, mountPoint is already set and IsMounted is still false,
                    // which is exactly what makes the retry below run.
                    lockerContainer.DecryptedPath = CryptFS.Mount(
                        mountPoint,
                        lockerContainer.EncryptedPath,
                        containerAccess.Keys.VolumeKey,
                        containerAccess.CryptConfigVersion,
                        false,
                        _fsArbiterProxy);

                    lockerContainer.FolderUpdateListener = new LockerFolderUpdateListener(_arbiter, 4000);
                    // Cloud lockers get two extra handlers: any watcher event publishes a
                    // whole-locker sync request, and each change passes its details to the cloud
                    // service for metadata updates.
                    if (lockerContainer.IsCloudLocker)
                    {
                        lockerContainer.FolderUpdateListener.WatcherExceptIgnoredFilesEventFired += (s, e) =>
                        {
                            _mediator.Publish(new LockerSyncRequired(containerAccess.Locker.LockerId)); // this will sync the whole locker, regardless of changed files in /All Files
                        };

                        lockerContainer.FolderUpdateListener.FileSystemExceptIgnoredChanged += (s, e) =>
                        {
                            _cloudService.UpdateMetadataByFilesystem(containerAccess.Locker, lockerContainer, e);
                        };
                    }

                    // Removing before adding means OnFileSystemChanged is subscribed at most once
                    // on this listener.
                    lockerContainer.FolderUpdateListener.FileSystemChanged -= OnFileSystemChanged;
                    lockerContainer.FolderUpdateListener.FileSystemChanged += OnFileSystemChanged;

                    // IsMounted is set before the tray and registry updates; if one of those
                    // throws, the retry condition sees true and no retry happens.
                    lockerContainer.IsMounted = true;

                    AddToLockers(containerAccess.Locker);

                    _lockerMountInfoManager.MarkLockerMounted(lockerContainer);

                    _logger.Info($"Locker `{containerAccess.Locker.LockerId}` mounted successfully");
                }
                else
                {
                    lockerContainer.DecryptedPath = alreadyMountedContainer.DecryptedPath;
                    lockerContainer.IsMounted = true;

                    _logger.Info($"Locker `{containerAccess.Locker.LockerId}` is already mounted!");
                }
            }
            catch (Exception mountException)
            {
                // The first failure is logged as a warning without the exception; only a failed
                // retry logs the error with its exception.
                if (mountRetry)
                {
                    _logger.Error($"Mount of `{containerAccess.Locker.LockerId}` failed", mountException);
                }
                else
                {
                    _logger.Warning($"Mount of `{containerAccess.Locker.LockerId}` failed, attempting retry...");
                }

                // Every exception, whatever its cause, is reported to the caller as
                // NotEnoughPermission.
                result = LockerLoadResult.NotEnoughPermission;
            }
            finally
            {
                _mountingSemaphore.Release();
            }

            // Retry (only once).
            if (!lockerContainer.IsMounted && !string.IsNullOrWhiteSpace(mountPoint) && !mountRetry)
            {
                try
                {
                    CryptFS.Unmount(mountPoint);
                }
                catch { }

                return await Mount(lockerContainer, containerAccess, true);
            }

            return result;
        }

        /// <summary>
        /// Follows the same steps, locking and single retry as Mount, but skips the file repair,
        /// uses the CryptFS mount without file name encryption and logs no success message.
        /// </summary>
        public async Task<LockerLoadResult> UnsafeMountNoFilenameEncryption(ILockerContainer lockerContainer, ContainerAccess containerAccess, bool mountRetry = false)
        {
            await _mountingSemaphore.WaitAsync();

            var result = LockerLoadResult.Ok;
            var mountPoint = string.Empty;

            try
            {
                _logger.Warning($"Unsafely mounting locker `{containerAccess.Locker.LockerId}` WITHOUT FILE NAME ENCRYPTION (retry: {mountRetry})...");

                if (!_lockerMountInfoManager.IsMounted(lockerContainer.Path, out var alreadyMountedContainer))
                {
                    mountPoint = GetMountLocation(lockerContainer.Name);

                    lockerContainer.DecryptedPath = CryptFS.UnsafeMountNoFilenameEncryption(
                        mountPoint,
                        lockerContainer.EncryptedPath,
                        containerAccess.Keys.VolumeKey,
                        containerAccess.CryptConfigVersion,
                        false,
                        _fsArbiterProxy);

                    lockerContainer.FolderUpdateListener = new LockerFolderUpdateListener(_arbiter, 4000);
                    if (lockerContainer.IsCloudLocker)
                    {
                        lockerContainer.FolderUpdateListener.WatcherExceptIgnoredFilesEventFired += (s, e) =>
                        {
                            _mediator.Publish(new LockerSyncRequired(containerAccess.Locker.LockerId)); // this will sync the whole locker, regardless of changed files in /All Files
                        };

                        lockerContainer.FolderUpdateListener.FileSystemExceptIgnoredChanged += (s, e) =>
                        {
                            _cloudService.UpdateMetadataByFilesystem(containerAccess.Locker, lockerContainer, e);
                        };
                    }

                    lockerContainer.FolderUpdateListener.FileSystemChanged -= OnFileSystemChanged;
                    lockerContainer.FolderUpdateListener.FileSystemChanged += OnFileSystemChanged;

                    lockerContainer.IsMounted = true;

                    AddToLockers(containerAccess.Locker);

                    _lockerMountInfoManager.MarkLockerMounted(lockerContainer);
                }
                else
                {
                    lockerContainer.DecryptedPath = alreadyMountedContainer.DecryptedPath;
                    lockerContainer.IsMounted = true;
                }
            }
            catch (Exception mountException)
            {
                if (mountRetry)
                {
                    _logger.Error($"Unsafe mount of `{containerAccess.Locker.LockerId}` failed", mountException);
                }
                else
                {
                    _logger.Warning($"Unsafe mount of `{containerAccess.Locker.LockerId}` failed, attempting retry...");
                }

                result = LockerLoadResult.NotEnoughPermission;
            }
            finally
            {
                _mountingSemaphore.Release();
            }

            // Retry (only once).
            if (!lockerContainer.IsMounted && !string.IsNullOrWhiteSpace(mountPoint) && !mountRetry)
            {
                try
                {
                    CryptFS.Unmount(mountPoint);
                }
                catch { }

                return await UnsafeMountNoFilenameEncryption(lockerContainer, containerAccess, true);
            }

            return result;
        }

        /// <summary>
        /// Forwards every change from a mounted locker's listener to the notification service;
        /// UnmountLocker detaches it again.
        /// </summary>
        private void OnFileSystemChanged(object sender, FileSystemChangeArgs e)
        {
            _fileSystemNotificationService.NotifyFileSystemChanged(e);
        }

        /// <summary>
        /// Copies the sync status held for the same path in the tray onto the new Locker object
        /// before adding it, so that status is carried over when a locker is mounted again.
        /// </summary>
        private void AddToLockers(Locker locker)
        {
            var foundLocker = _trayLockerManager.FindLocker(locker.Path);

            if (foundLocker != null)
            {
                locker.SyncStatus = foundLocker.SyncStatus;
            }

            _trayLockerManager.AddLocker(locker);
        }

        /// <summary>
        /// Returns true when nothing is mounted at the path, while the container overload returns
        /// false for a container that is not mounted.
        /// </summary>
        public async Task<bool> Unmount(string path)
        {
            var result = true;

            var isFound = _lockerMountInfoManager.IsMounted(path, out var lockerContainer);
            if (isFound)
            {
                result = await Unmount(lockerContainer);
            }

            return result;
        }

        /// <summary>
        /// Like Unmount(string): true when nothing is mounted at the path, otherwise the result of
        /// the forced unmount.
        /// </summary>
        public async Task<bool> ForceUnmount(string path)
        {
            var result = true;

            var isFound = _lockerMountInfoManager.IsMounted(path, out var lockerContainer);
            if (isFound)
            {
                result = await ForceUnmount(lockerContainer);
            }

            return result;
        }

        /// <summary>
        /// The mounted check runs before the semaphore is taken; after that the locker is unmounted
        /// without the in-use and running-process checks that Unmount makes.
        /// </summary>
        public async Task<bool> ForceUnmount(ILockerContainer lockerContainer)
        {
            var locker = _trayLockerManager.FindLocker(lockerContainer.Path);

            _logger.Info($"Attempting to force-unmount locker `{locker?.LockerId}`...");

            if (!_lockerMountInfoManager.IsMounted(lockerContainer))
            {
                _logger.Info($"Locker `{locker?.LockerId}` is not mounted.");
                return false;
            }

            // Waiting here keeps a forced unmount from overlapping a mount or another unmount.
            await _mountingSemaphore.WaitAsync();

            var success = true;

            try
            {
                _logger.Warning($"Force-unmounting locker `{locker?.LockerId}`!");

                // Don't call IsLockerInUse() or other checks, just force close.
                await UnmountLocker(lockerContainer);

                _logger.Info($"Locker `{locker?.LockerId}` unmounted successfully.");
            }
            catch (Exception ex)
            {
                _logger.Error($"force-unmounting of `{locker?.LockerId}` failed", ex);

                // Any exception from UnmountLocker turns into false; the semaphore is still
                // released in finally.
                success = false;
            }
            finally
            {
                _mountingSemaphore.Release();
            }

            return success;
        }

        /// <summary>
        /// Refuses to unmount while the locker is in use or a process started through the process
        /// start service is still running under its decrypted path; returns true only when
        /// UnmountLocker finishes.
        /// </summary>
        public async Task<bool> Unmount(ILockerContainer lockerContainer)
        {
            var locker = _trayLockerManager.FindLocker(lockerContainer.Path);

            _logger.Info($"Attempting to unmount locker `{locker?.LockerId}`...");

            if (!_lockerMountInfoManager.IsMounted(lockerContainer))
            {
                _logger.Info($"Locker `{locker?.LockerId}` is not mounted.");
                return false;
            }

            await _mountingSemaphore.WaitAsync();

            var success = false;

            try
            {
                // The early return inside try still passes through finally, so the semaphore is
                // released in this case too.
                if (await IsLockerInUse(lockerContainer) || _processStartService.AnyRunning(lockerContainer.DecryptedPath))
                {
                    _logger.Warning($"Unable to unmount `{locker?.LockerId}`: locker is still in use.");
                    return false;
                }

                await UnmountLocker(lockerContainer);

                _logger.Info($"Locker `{locker?.LockerId}` unmounted successfully.");

                success = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and success stays false, so callers get false rather than an
                // exception.
                _logger.Error($"Unmounting of `{locker?.LockerId}` failed", ex);
            }
            finally
            {
                _mountingSemaphore.Release();
            }

            return success;
        }

        /// <summary>
        /// Callers hold the semaphore. Unmounts every registered container that shares this
        /// container's path, publishing LockerUnmounting for each before its CryptFS call when the
        /// tray knows the locker.
        /// </summary>
        private async Task UnmountLocker(ILockerContainer lockerContainer)
        {
            var locker = _trayLockerManager.FindLocker(lockerContainer.Path);

            var mountedLockers = _lockerMountInfoManager.GetMountedLockersByPath(lockerContainer.Path);

            foreach (var mountedLocker in mountedLockers)
            {
                if (locker != null)
                {
                    await _mediator.Publish(new LockerUnmounting(locker.LockerId, mountedLocker.DecryptedPath));
                }

                try
                {
                    // When the decrypted folder no longer exists, CryptFS is not called, but the
                    // container is still marked unmounted below.
                    if (IO.DirectoryExists(mountedLocker.DecryptedPath))
                    {
                        CryptFS.Unmount(mountedLocker.DecryptedPath);

                        DeleteUnmountedPath(mountedLocker.DecryptedPath);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warning("Error while unmounting locker", ex);
                    // Rethrowing stops the loop, so the remaining containers and the rename below
                    // are skipped and the caller's catch reports the failure.
                    throw;
                }

                // The locker is marked unmounted only after the CryptFS call succeeds, so it stays
                // tracked if the unmount throws.
                mountedLocker.IsMounted = false;
                _lockerMountInfoManager.MarkLockerUnmounted(mountedLocker);

                // Detaches the forwarding handler so a listener left in memory no longer reaches
                // the notification service.
                lockerContainer.FolderUpdateListener.FileSystemChanged -= OnFileSystemChanged;
            }

            if (locker != null)
            {
                // Renames the tray's locker to its NewName only after all of its mounts are gone.
                _trayLockerManager.RenameLocker(locker, locker.NewName);
            }
        }

        /// <summary>
        /// Errors are swallowed so a leftover folder never fails an unmount that has already
        /// succeeded.
        /// </summary>
        private void DeleteUnmountedPath(string path)
        {
            // Makes sure that test locker does not leave garbage in the file system.
            try
            {
                if (IO.DirectoryExists(path))
                {
                    IO.DeleteDirectory(path, false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Holds the semaphore for the whole pass. Returns true when nothing was mounted or no
        /// exception escaped, even if single lockers failed; those failures only decide whether
        /// volume links are deleted.
        /// </summary>
        public async Task<bool> UnmountAll()
        {
            _logger.Info("Attempting to unmount all mounted lockers...");

            await _mountingSemaphore.WaitAsync();

            try
            {
                var mountedLockers = _lockerMountInfoManager.GetMountedLockers();

                if (mountedLockers == null || mountedLockers.Length == 0)
                {
                    _logger.Info("No lockers mounted.");
                    return true;
                }

                var unmount = await UnmountSingleLocker(mountedLockers);

                // Every locker is marked unmounted in the registry, including any whose CryptFS
                // unmount failed.
                _lockerMountInfoManager.MarkAllLockersUnmounted();

                if (unmount)
                {
                    // Volume folders are deleted only when every single unmount succeeded.
                    DeleteVolumeLinks();
                }

                _logger.Info("All lockers unmounted...");
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("UnmountAll failed", ex);
                return false;
            }
            finally
            {
                _mountingSemaphore.Release();
            }
        }

        /// <summary>
        /// Each locker is handled in its own try, so one failure does not stop the others; it
        /// returns false if any of them threw.
        /// </summary>
        private async Task<bool> UnmountSingleLocker(ILockerContainer[] mountedLockers)
        {
            var unmounted = true;

            foreach (var mountedLocker in mountedLockers)
            {
                try
                {
                    var locker = _trayLockerManager.FindLocker(mountedLocker.Path);

                    _logger.Info($"Attempting to unmount locker `{locker?.LockerId}`...");

                    if (locker != null)
                    {
                        await _mediator.Publish(new LockerUnmounting(locker.LockerId, mountedLocker.DecryptedPath));
                    }

                    // The flag is cleared and the listener disposed before CryptFS.Unmount, so a
                    // locker whose unmount then throws is already flagged as unmounted.
                    mountedLocker.IsMounted = false;
                    mountedLocker.FolderUpdateListener?.Dispose();

                    CryptFS.Unmount(mountedLocker.DecryptedPath);

                    DeleteUnmountedPath(mountedLocker.DecryptedPath);
                }
                catch
                {
                    unmounted = false;
                }
            }

            return unmounted;
        }

        /// <summary>
        /// Builds the folder under the app data Volumes folder named after the locker, lets
        /// ResolveFolderUniquePath choose the final path, and creates that folder when it does not
        /// exist.
        /// </summary>
        private string GetMountLocation(string lockerName)
        {
            var lockerPath = IO.PathCombine(PathConstants.AppDataPath, "Volumes", lockerName);
            var mountPoint = FileSystemManagerHelper.ResolveFolderUniquePath(lockerPath);

            if (!IO.DirectoryExists(mountPoint))
            {
                IO.CreateDirectory(mountPoint);
            }

            return mountPoint;
        }

        /// <summary>
        /// Passes straight to the mount registry; the active flags set here are what GetInactive
        /// and IsAnyLockersInactive read.
        /// </summary>
        public void SetActive(string path, bool isActive, bool deactivateLockers = false)
        {
            _lockerMountInfoManager.SetActive(path, isActive, deactivateLockers);
        }

        /// <summary>
        /// The checks run in order and stop at the first hit: operations by the file system
        /// manager, then clipboard items, then use by other apps; the last two are awaited only
        /// when their delegate is set.
        /// </summary>
        public async Task<bool> IsLockerInUse(ILockerContainer locker)
        {
            // Started by EvriLix
            if (_fileSystemManager.AnyOperationsOnLocker(locker.DecryptedPath))
            {
                return true;
            }

            // Any clipboard items
            var anyClipboardItems = IsAnyClipboardItems != null && await IsAnyClipboardItems(locker.DecryptedPath);
            if (anyClipboardItems)
            {
                return true;
            }

            // Busy in other apps (e.g. opened file)
            var anyBusyInOtherApps = IsBusyInAnotherApp != null && await IsBusyInAnotherApp(locker.DecryptedPath);
            if (anyBusyInOtherApps)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Locker selection is left to the registry's GetInactive, and each pick goes through the
        /// normal Unmount, so a locker that is in use is refused there rather than forced.
        /// </summary>
        public async Task UnmountAllInactive()
        {
            // Delay to allow Tray to access Mounter without throwing DB lock exception.
            await Task.Delay(Constants.UnmountDelay);

            // Only one loop runs at a time; a call that arrives while the flag is set just returns
            // after its delay.
            if (_isUnmounting)
            {
                return;
            }

            _logger.Info("Attempting to unmount all inactive lockers...");

            try
            {
                _isUnmounting = true;
                _isStopUnmounting = false;

                // Each pass checks the mount registry again, so lockers that become active or busy
                // during the loop are not unmounted.
                while (await IsAnyLockersInactive())
                {
                    var locker = _lockerMountInfoManager.GetInactive();

                    // A stop request or an empty registry result ends the loop early; the finally
                    // block still clears both flags.
                    if (locker == null || _isStopUnmounting)
                    {
                        _logger.Info("Stopping unmounting of inactive lockers.");
                        return;
                    }

                    await Unmount(locker);

                    // The same delay as at the start is kept between unmounts.
                    await Task.Delay(Constants.UnmountDelay);
                }

                _logger.Info("Finished unmounting all inactive lockers...");
            }
            catch (Exception ex)
            {
                _logger.Error("Inactive unmount failed", ex);
            }
            finally
            {
                // Clearing both flags in finally lets a later call start, even after an exception
                // or an early return.
                _isUnmounting = false;
                _isStopUnmounting = false;
            }
        }

        /// <summary>
        /// Delete volume folders and symbolic links that were created on Mount
        /// Due to mount point NOT being created on mount but CreateDirectory(path) after Unmount
        /// </summary>
        private void DeleteVolumeLinks()
        {
            // Nothing is done when the volumes folder is missing.
            if (!Directory.Exists(PathConstants.LockerVolumesPath))
            {
                return;
            }

            // Only direct children are listed; each is deleted on its own so one failure is logged
            // and the rest are still tried.
            var directories = Directory.GetDirectories(PathConstants.LockerVolumesPath, "*", SearchOption.TopDirectoryOnly);

            foreach (var path in directories)
            {
                try
                {
                    IO.DeleteDirectory(path, false);
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to delete volume link", ex);
                }
            }
        }

        /// <summary>
        /// Check for inactive mounted lockers that do not have any processes currently running
        /// </summary>
        private async Task<bool> IsAnyLockersInactive()
        {
            // Returns true on the first mounted locker that is both inactive and not in use; an
            // empty list gives false.
            var mountedLockers = _lockerMountInfoManager.GetMountedLockers();

            foreach (var mountedLocker in mountedLockers)
            {
                if (!mountedLocker.IsActive && !await IsLockerInUse(mountedLocker))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asks a running UnmountAllInactive loop to stop; the flag is read at the next pass, not
        /// in the middle of an unmount.
        /// </summary>
        public void StopUnmounting()
        {
            _isStopUnmounting = true;
        }

        /// <summary>
        /// The semaphore is disposed and set to null, so Mount and the unmount methods must not be
        /// called after Dispose.
        /// </summary>
        public void Dispose()
        {
            _mountingSemaphore?.Dispose();
            _mountingSemaphore = null;

            if (_fsArbiterProxy != null)
            {
                // KeepAlive keeps the proxy reachable up to this point, before it is disposed and
                // the field cleared.
                GC.KeepAlive(_fsArbiterProxy);
                _fsArbiterProxy.Dispose();
                _fsArbiterProxy = null;
            }
        }
    }
}
