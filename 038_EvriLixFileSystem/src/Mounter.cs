/*
 * Mounts encrypted locker containers through CryptFS into folders under the app data Volumes
 * directory, and records each one in an in-memory list of mounted lockers. The two mount methods
 * share one semaphore. Each tries once and, if it fails after creating a mount point, unmounts
 * that point and retries once with logging. IsMounted removes entries whose flag is off or whose
 * decrypted folder has vanished. Unmount, UnmountAll and UnmountAllInactive all read and shrink
 * the same list. Lockers still in use are kept mounted unless the unmount is forced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Data;
using EvriLix.Core.Extensions;
using EvriLix.Core.FileSystem;
using EvriLix.Core.Helpers;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Defaults;
using EvriLix.Data.Enums;
using EvriLix.Data.Events;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Arbiter;
using EvriLix.FileSystem.Helpers;
using EvriLix.FileSystem.Interfaces;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SharedLib;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem
{
    [AppScope(Scope.Singleton, true)]
    public class Mounter : IMounter, IDisposable
    {
        private readonly CurrentUser _currentUser;
        private readonly IProcessStartService _processStartService;
        private readonly ICloudService _cloudService;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();
        private readonly IFileSystemArbiter _arbiter;

        /// <summary>
        /// Makes the two mount methods run one at a time, so two callers cannot both see a locker
        /// as unmounted and mount it twice.
        /// </summary>
        private SemaphoreSlim _mountingSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Only UnmountAll takes this semaphore; single Unmount calls and UnmountAllInactive do
        /// not.
        /// </summary>
        private SemaphoreSlim _unmountSemaphore = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Entries are matched by Path, ignoring case. IsMounted prunes stale entries from this
        /// list as a side effect of checking it.
        /// </summary>
        private List<ILockerContainer> _mountedLockers = new List<ILockerContainer>();
        /// <summary>
        /// Passed to every CryptFS mount call, and released in Dispose.
        /// </summary>
        private CryptFSArbiterProxy _fsArbiterProxy;
        /// <summary>
        /// Keeps a second UnmountAllInactive call from starting while one is already looping.
        /// </summary>
        private bool _isUnmounting;
        /// <summary>
        /// Set by StopUnmounting and checked once per loop pass in UnmountAllInactive.
        /// </summary>
        private bool _isStopUnmounting;

        /// <summary>
        /// Optional hooks that IsLockerInUse calls with the decrypted path. A null hook is skipped
        /// and counts as not busy.
        /// </summary>
        public Func<string, Task<bool>> IsAnyClipboardItems { get; set; }
        public Func<string, Task<bool>> IsBusyInAnotherApp { get; set; }

        public Mounter(CurrentUser currentUser, IProcessStartService processStartService, EvriLixFSArbiter fsArbiter, ICloudService cloudService)
        {
            _currentUser = currentUser;
            _processStartService = processStartService;
            _cloudService = cloudService;
            _arbiter = fsArbiter;
            // The arbiter is cast to CryptFSArbiterManaged here, so an arbiter of any other
            // runtime type throws InvalidCastException at construction.
            _fsArbiterProxy = new CryptFSArbiterProxy((CryptFSArbiterManaged)fsArbiter);
        }

        /// <summary>
        /// Returns None on success, including when the locker is already mounted. Returns
        /// LockerMountFailed when the first attempt and the retry both fail.
        /// </summary>
        public async Task<LockerLoadResult> Mount(ILockerContainer lockerContainer, ContainerAccess containerAccess, bool mountRetry = false)
        {
            await _mountingSemaphore.WaitAsync();
            var result = LockerLoadResult.None;

            var mountPoint = string.Empty;
            try
            {
                // When a live entry with the same path exists, the container reuses that entry's
                // decrypted path instead of mounting again.
                if (!IsMounted(lockerContainer.Path, out var mountedLocker))
                {
                    mountPoint = GetMountLocation(lockerContainer.Name);
                    // A failed repair only shows an error message, and mounting goes on
                    // regardless.
                    var fixResult = await LockerDirivFilesHandler.FixDirivFiles(lockerContainer.EncryptedPath, containerAccess.Keys.VolumeKey);

                    if (!fixResult.Success)
                    {
                        _cloudService.DoShowErrorMessage(Strings.LockersFailedToLoadProperlyMessage);
                    }

                    // The folder CryptFS returns is stored as DecryptedPath. Later unmounts use
                    // this folder, not mountPoint.
                    var mountedFolderPath = CryptFS.Mount(mountPoint, lockerContainer.EncryptedPath, containerAccess.Keys.VolumeKey, containerAccess.CryptConfigVersion, false, _fsArbiterProxy);
                    lockerContainer.DecryptedPath = mountedFolderPath;

                    ///initialize listener
                    lockerContainer.FolderUpdateListener = new LockerFolderUpdateListener(_arbiter, Constants.FILE_WATCHER_CACHE_EXPIRATION);

                    // For cloud lockers, every non-ignored watcher event triggers an upload of
                    // this Recent, and each change updates cloud metadata. Both handlers capture
                    // containerAccess.
                    if (lockerContainer.IsCloudLocker)
                    {
                        lockerContainer.FolderUpdateListener.WatcherExceptIgnoredFilesEventFired += (s, e) =>
                        {
                            _cloudService.Upload(containerAccess.Recent);
                        };

                        lockerContainer.FolderUpdateListener.FileSystemExceptIgnoredChanged += (s, e) =>
                        {
                            _cloudService.UpdateMetadataByFilesystem(containerAccess.Recent, lockerContainer, e);
                        };
                    }

                    // The flag is set only after the mount and listener setup succeed. The finally
                    // block reads it to decide whether to retry.
                    lockerContainer.IsMounted = true;
                    AddToRecents(containerAccess.Recent);
                    _mountedLockers.Add(lockerContainer);
                }
                else
                {
                    lockerContainer.DecryptedPath = mountedLocker.DecryptedPath;
                    lockerContainer.IsMounted = true;
                }
            }
            catch (Exception e)
            {
                // Failures on the first attempt are not logged, so only a failed retry leaves a
                // log entry.
                if (mountRetry)
                {
                    _logger.Error("Mount failed: " + lockerContainer.EncryptedPath, e, MelranexLoggerScope.LockerMounting);
                }

                result = LockerLoadResult.LockerMountFailed;
            }
            finally
            {
                // The semaphore is released before the retry. If it were not, the recursive call
                // would wait forever on this single-slot semaphore.
                _mountingSemaphore.Release();

                // Example: the first CryptFS.Mount throws. mountPoint is set and IsMounted is
                // false, so the half-made mount is unmounted, ignoring errors, and Mount runs
                // again with mountRetry true. If that also throws, it logs and returns
                // LockerMountFailed, and its own finally does not retry. If the failure happened
                // inside GetMountLocation, mountPoint is still empty and no retry happens.
                if (!lockerContainer.IsMounted && !string.IsNullOrWhiteSpace(mountPoint) && !mountRetry)
                {
                    try
                    {
                        CryptFS.Unmount(mountPoint);
                    }
                    catch {}

                    result = await Mount(lockerContainer, containerAccess, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same flow as Mount, including the single retry. It mounts through
        /// CryptFS.UnsafeMountNoFilenameEncryption and skips the repair step and its error message.
        /// </summary>
        public async Task<LockerLoadResult> UnsafeMountNoFilenameEncryption(ILockerContainer lockerContainer, ContainerAccess containerAccess, bool mountRetry = false)
        {
            await _mountingSemaphore.WaitAsync();

            var mountPoint = string.Empty;
            LockerLoadResult result;

            try
            {
                if (!IsMounted(lockerContainer.Path, out var mountedLocker))
                {
                    mountPoint = GetMountLocation(lockerContainer.Name);
                    var mountedFolderPath = CryptFS.UnsafeMountNoFilenameEncryption(mountPoint, lockerContainer.EncryptedPath, containerAccess.Keys.VolumeKey, containerAccess.CryptConfigVersion, false, _fsArbiterProxy);
                    lockerContainer.DecryptedPath = mountedFolderPath;

                    ///initialize listener
                    lockerContainer.FolderUpdateListener = new LockerFolderUpdateListener(_arbiter, Constants.FILE_WATCHER_CACHE_EXPIRATION);

                    if (lockerContainer.IsCloudLocker)
                    {
                        lockerContainer.FolderUpdateListener.WatcherExceptIgnoredFilesEventFired += (s, e) =>
                        {
                            _cloudService.Upload(containerAccess.Recent);
                        };

                        lockerContainer.FolderUpdateListener.FileSystemExceptIgnoredChanged += (s, e) =>
                        {
                            _cloudService.UpdateMetadataByFilesystem(containerAccess.Recent, lockerContainer, e);
                        };
                    }

                    lockerContainer.IsMounted = true;
                    AddToRecents(containerAccess.Recent);
                    _mountedLockers.Add(lockerContainer);
                }
                else
                {
                    lockerContainer.DecryptedPath = mountedLocker.DecryptedPath;
                    lockerContainer.IsMounted = true;
                }

                result = LockerLoadResult.None;
            }
            catch (Exception e)
            {
                if (mountRetry)
                {
                    _logger.Error("Mount failed: " + lockerContainer.EncryptedPath, e, MelranexLoggerScope.LockerMounting);
                }

                result = LockerLoadResult.LockerMountFailed;
            }
            finally
            {
                _mountingSemaphore.Release();

                if (!lockerContainer.IsMounted && !string.IsNullOrWhiteSpace(mountPoint) && !mountRetry)
                {
                    try
                    {
                        CryptFS.Unmount(mountPoint);
                    }
                    catch { }

                    result = await UnsafeMountNoFilenameEncryption(lockerContainer, containerAccess, true);
                }
            }

            return result;
        }

        /// <summary>
        /// If the path is already in recents, ignoring case, the stored SyncStatus is copied onto
        /// the new Recent, so adding it again does not reset that status.
        /// </summary>
        private void AddToRecents(Recent recent)
        {
            if (_currentUser.Settings.Recents.Exists((r) => r.Path.EqualsIgnoringCase(recent.Path)))
            {
                recent.SyncStatus = _currentUser?.Settings?.Recents?.FirstOrDefault(r => r.Path.EqualsIgnoringCase(recent.Path))?.SyncStatus ?? default;
            }

            _currentUser.Settings.AddToRecents(recent, false);
        }

        public bool IsMounted(ILockerContainer lockerContainer)
        {
            return IsMounted(lockerContainer.Path, out _);
        }

        public bool IsMounted(string path, out ILockerContainer locker)
        {
            // The first entry whose path matches, ignoring case, is taken. Duplicates beyond it
            // are not examined here.
            locker = _mountedLockers.FirstOrDefault(ml => ml.Path.EqualsIgnoringCase(path));

            // An entry whose flag is false, or whose decrypted folder no longer exists, is treated
            // as stale. It is removed from the list and reported as not mounted.
            if (locker?.IsMounted == false || (locker != null && !IO.DirectoryExists(locker.DecryptedPath)))
            {
                _mountedLockers.Remove(locker);
                locker = null;
            }

            return locker != null;
        }

        /// <summary>
        /// A path with no recorded mount counts as a successful unmount and returns true.
        /// </summary>
        public async Task<bool> Unmount(string path, bool forceUnmount = false)
        {
            var locker = _mountedLockers.FirstOrDefault(ml => ml.Path.EqualsIgnoringCase(path));
            return locker == null || await Unmount(locker, forceUnmount);
        }

        /// <summary>
        /// Returns true only when the locker was mounted and either the unmount was forced, or it
        /// is not in use and no started process runs from its decrypted path. Any other case, or an
        /// exception, returns false.
        /// </summary>
        public async Task<bool> Unmount(ILockerContainer lockerContainer, bool forceUnmount = false)
        {
            try
            {
                if (IsMounted(lockerContainer) && (forceUnmount || (!await IsLockerInUse(lockerContainer) && !_processStartService.AnyRunning(lockerContainer.DecryptedPath))))
                {
                    // Loops over a copy because entries are removed inside the loop, and every
                    // entry with the same path is handled. A failing CryptFS unmount is swallowed,
                    // and the entry stays removed with its flag cleared.
                    foreach (var locker in _mountedLockers.Where(ml => ml.Path.EqualsIgnoringCase(lockerContainer.Path)).ToList())
                    {
                        locker.IsMounted = false;
                        _mountedLockers.Remove(locker);

                        try
                        {
                            if (IO.DirectoryExists(locker.DecryptedPath))
                            {
                                CryptFS.Unmount(locker.DecryptedPath);
                                DeleteUnmountedPath(locker.DecryptedPath);
                            }
                        }
                        catch { }
                    }

                    // Runs once all matching entries are gone. The method returns true even when a
                    // CryptFS unmount above failed.
                    LockerRenameHelper.TryRename(lockerContainer.Path, _currentUser);
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                _logger.Error("Unmount failed: " + lockerContainer.EncryptedPath, e, MelranexLoggerScope.LockerMounting);
                return false;
            }
        }

        /// <summary>
        /// Errors are swallowed, so a leftover folder never makes an unmount fail.
        /// </summary>
        private void DeleteUnmountedPath(string path)
        {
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
        /// Returns true even when some lockers failed to unmount, and false only when something
        /// outside the per-locker handling throws. The list is cleared either way.
        /// </summary>
        public async Task<bool> UnmountAll()
        {
            await _unmountSemaphore.WaitAsync();

            try
            {
                if (_mountedLockers == null || _mountedLockers.Count == 0)
                {
                    return true;
                }

                bool success = true;

                foreach (var lockerContainer in _mountedLockers.ToList())
                {
                    try
                    {
                        // The flag is cleared and the listener disposed before the CryptFS call. A
                        // locker whose unmount throws still ends up marked unmounted and is
                        // dropped by the Clear below.
                        lockerContainer.IsMounted = false;
                        lockerContainer.FolderUpdateListener?.Dispose();
                        CryptFS.Unmount(lockerContainer.DecryptedPath);

                        DeleteUnmountedPath(lockerContainer.DecryptedPath);
                    }
                    catch
                    {
                        success = false;
                    }
                }

                _mountedLockers.Clear();

                // Volume links are deleted only when every locker unmounted without error.
                if (success)
                {
                    DeleteVolumeLinks();
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("UnmountAll failed", e, MelranexLoggerScope.LockerMounting);
                return false;
            }
            finally
            {
                _unmountSemaphore.Release();
            }
        }

        /// <summary>
        /// Builds the desired path as AppData/Volumes/lockerName, passes it through
        /// ResolveFolderUniquePath, and creates the resulting folder when it is missing.
        /// </summary>
        private string GetMountLocation(string lockerName)
        {
            var desiredLoc = IO.PathCombine(Constants.AppDataPath, "Volumes", lockerName);
            var mountedLocation = FileSystemManager.ResolveFolderUniquePath(desiredLoc);

            if (!IO.DirectoryExists(mountedLocation))
            {
                IO.CreateDirectory(mountedLocation);
            }

            return mountedLocation;
        }

        /// <summary>
        /// For the matching locker, activation takes effect at once. Deactivation is deferred
        /// through DeactivateOnFilesCacheClear while its listener cache is not clear. With
        /// deactivateLockers, each other locker whose cache is clear is deactivated, and others
        /// stay as they are. Every mounted locker must have a FolderUpdateListener, or this throws.
        /// </summary>
        public void SetActive(string path, bool isActive, bool deactivateLockers = false)
        {
            foreach (var locker in _mountedLockers)
            {
                if (locker.Path.EqualsIgnoringCase(path))
                {
                    if (!isActive && !locker.FolderUpdateListener.IsCacheClear)
                    {
                        locker.DeactivateOnFilesCacheClear = true;
                    }
                    else
                    {
                        locker.IsActive = isActive;
                    }
                }
                else if (deactivateLockers && locker.FolderUpdateListener.IsCacheClear)
                {
                    locker.IsActive = false;
                }
            }
        }

        /// <summary>
        /// Checks run in order: ongoing file operations, then the clipboard hook, then the
        /// other-app hook. The first one that reports busy returns true without running the rest.
        /// </summary>
        public async Task<bool> IsLockerInUse(ILockerContainer locker)
        {
            if (FileSystemManager.AnyOperationsOnLocker(locker.DecryptedPath))
            {
                return true;
            }

            if (IsAnyClipboardItems != null && await IsAnyClipboardItems(locker.DecryptedPath))
            {
                return true;
            }

            if (IsBusyInAnotherApp != null && await IsBusyInAnotherApp(locker.DecryptedPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Waits two seconds first, and returns at once if another run is in progress. Each pass
        /// unmounts one inactive locker without forcing, then waits two seconds before checking
        /// again.
        /// </summary>
        public async Task UnmountAllInactive()
        {
            await Task.Delay(TimeSpan.FromSeconds(2));
            if (_isUnmounting)
            {
                return;
            }

            try
            {
                _isUnmounting = true;
                // The stop flag is reset at the start, so a StopUnmounting call made before the
                // run begins is discarded.
                _isStopUnmounting = false;

                while (await IsAnyLockersInactive())
                {
                    // Picks the inactive locker with the latest Activated value. It need not be
                    // the idle, unused locker that IsAnyLockersInactive found.
                    var inactiveLocker = _mountedLockers.OrderByDescending(ml => ml.Activated).FirstOrDefault(ml => !ml.IsActive);

                    if (inactiveLocker == null || _isStopUnmounting)
                    {
                        return;
                    }

                    await Unmount(inactiveLocker, false);
                    await Task.Delay(TimeSpan.FromSeconds(2));
                }
            }
            catch (Exception e)
            {
                _logger.Error("Inactive unmount failed", e, MelranexLoggerScope.LockerMounting);
            }
            finally
            {
                // Resetting both flags lets a later call start again and keeps an old stop request
                // from carrying over.
                _isUnmounting = false;
                _isStopUnmounting = false;
            }
        }

        /// <summary>
        /// Deletes each top-level subfolder of LockerVolumesPath. A failure is logged and the loop
        /// moves on to the next one.
        /// </summary>
        private void DeleteVolumeLinks()
        {
            if (!System.IO.Directory.Exists(Constants.LockerVolumesPath))
            {
                return;
            }

            var links = System.IO.Directory.GetDirectories(Constants.LockerVolumesPath, "*", System.IO.SearchOption.TopDirectoryOnly);

            foreach (var lockerLink in links)
            {
                try
                {
                    IO.DeleteDirectory(lockerLink, false);
                }
                catch (Exception e)
                {
                    _logger.Error("Failed to delete volume link", e, MelranexLoggerScope.LockerMounting);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as one mounted locker is both inactive and not in use, as judged by
        /// IsLockerInUse.
        /// </summary>
        private async Task<bool> IsAnyLockersInactive()
        {
            foreach (var locker in _mountedLockers)
            {
                if (!locker.IsActive && !await IsLockerInUse(locker))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes effect only at the next pass of UnmountAllInactive, so an unmount already in
        /// progress finishes first.
        /// </summary>
        public void StopUnmounting()
        {
            _isStopUnmounting = true;
        }

        /// <summary>
        /// Releases the mounting semaphore and the arbiter proxy. Mounted lockers are not unmounted
        /// here.
        /// </summary>
        public void Dispose()
        {
            _mountingSemaphore?.Dispose();
            _mountingSemaphore = null;
            if (_fsArbiterProxy != null)
            {
                GC.KeepAlive(_fsArbiterProxy);
                _fsArbiterProxy.Dispose();
                _fsArbiterProxy = null;
            }
        }
    }
}
