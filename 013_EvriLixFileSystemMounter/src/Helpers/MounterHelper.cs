/*
 * Connects the tray's locker service to the mounter: the constructor plugs this object's mount,
 * unmount, delete, restore and lookup methods into the ILockerService delegates, so those calls
 * end up here. A mount first opens the container's configuration through IConfigReader, passes the
 * opened result to IMounter.Mount, and then confirms the mount through ILockerMountInfoManager,
 * which is the registry that every IsMounted check reads. Lookups by id go through
 * ITrayLockerManager and then unmount by path. Switching away from an active locker raises
 * OpenLocker with a neighbouring locker. A MediatR request returns the decrypted path of a mounted
 * locker.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Comparators;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.Models;
using EvriLix.Core.TaskRunner;
using EvriLix.Core.Topics.FileSystem.Local;
using EvriLix.Data.Config;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Exceptions;
using EvriLix.Data.Languages;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.MediatorMessages;
using EvriLix.FileSystem.Mounter.Interfaces;
using EvriLix.FileSystem.Shared.LockerCreation;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.Infrastructure.Configuration.Interfaces;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

using LockerExtensions = EvriLix.Core.Extensions.LockerExtensions;

namespace EvriLix.FileSystem.Mounter.Helpers
{
    [AppScope(Scope.Singleton, true, AppUsing.Tray)]
    public class MounterHelper : IMounterHelper, IRequestHandler<GetMountedLockerPathMessage, string>
    {
        private readonly IMounter _mounter;
        public event EventHandler<OpenLockerWithSourceRequest> OpenLocker;

        private readonly IConfigReader _configReader;
        private readonly ILockerContainerCreator _lockerContainerCreator;
        private readonly ILockerService _lockerService;
        private readonly ITrayLockerManager _trayLockerManager;

        private readonly ILocalLockerEventsService _localLockerEventsService;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly ILockerMountInfoManager _lockerMountInfoManager;
        private readonly IMediator _mediator;

        /// <summary>
        /// Static, so every instance pushes unmount-inactive work onto one shared runner.
        /// </summary>
        private static readonly LastTaskRunner _unmountQueue = new();

        public MounterHelper(IMounter mounter,
                             IConfigReader configReader,
                             ILockerContainerCreator lockerContainerCreator,
                             ILockerService lockerService,
                             ITrayLockerManager trayLockerManager,
                             ILocalLockerEventsService localLockerEventsService,
                             IKeyChainLockService keyChainLockService,
                             ILockerMountInfoManager lockerMountInfoManager,
                             IMediator mediator)
        {
            _mounter = mounter;
            _configReader = configReader;
            _lockerContainerCreator = lockerContainerCreator;
            _lockerService = lockerService;
            _trayLockerManager = trayLockerManager;

            _localLockerEventsService = localLockerEventsService;
            _keyChainLockService = keyChainLockService;
            _lockerMountInfoManager = lockerMountInfoManager;
            _mediator = mediator;

            // After these assignments, mount, unmount, delete, restore and lookup requests made
            // through _lockerService are served by this instance and its IMounter.
            _lockerService.Mount = MountLocker;

            _lockerService.Unmount = async locker => await Unmount(locker);

            _lockerService.IsLockerInUse = IsLockerInUse;
            _lockerService.GetMounted = GetMounted;
            _lockerService.DeleteLocker = async (locker, removeFromLockersList) => await DeleteLocker(locker, removeFromLockersList);
            _lockerService.RestoreLocker = async (locker, item) => await RestoreLocker(locker, item);
            _lockerService.UnmountLockerAndMountNext = async locker => await UnmountAndMountNext(locker);
        }

        /// <summary>
        /// Returns null rather than throwing when nothing is mounted at the path.
        /// </summary>
        public ILockerContainer GetMounted(string path) => IsMounted(path, out var locker) ? locker : null;

        public bool IsMounted(string path, out ILockerContainer locker) => _lockerMountInfoManager.IsMounted(path, out locker);

        public Task<bool> Unmount(ILockerContainer locker) => _mounter.Unmount(locker);
        public Task<bool> ForceUnmount(ILockerContainer locker) => _mounter.ForceUnmount(locker);

        public Task<bool> Unmount(string path) => _mounter.Unmount(path);
        public Task<bool> ForceUnmount(string path) => _mounter.ForceUnmount(path);

        /// <summary>
        /// An unknown id gives false without reaching the mounter; otherwise the unmount goes by
        /// the locker's path, not by a container object.
        /// </summary>
        public Task<bool> Unmount(Guid lockerId)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);
            if (locker == null)
            {
                return Task.FromResult(false);
            }

            return _mounter.Unmount(locker.Path);
        }

        public Task<bool> ForceUnmount(Guid lockerId)
        {
            var locker = _trayLockerManager.FindLocker(lockerId);
            if (locker == null)
            {
                return Task.FromResult(false);
            }

            return _mounter.ForceUnmount(locker.Path);
        }

        /// <summary>
        /// Stops the mounter's unmounting first. It then reuses an existing mount when the registry
        /// has one, and mounts otherwise, passing through the mount error text on failure.
        /// </summary>
        public async Task<Result<ILockerContainer>> GetLockerContainer(Locker locker)
        {
            _mounter.StopUnmounting();

            if (IsMounted(locker.Path, out var mounted))
            {
                return Result.Ok(mounted);
            }

            var mountRestoreResult = await MountLocker(locker);

            if (!mountRestoreResult.Success)
            {
                return Result.Fail<ILockerContainer>(mountRestoreResult.Error);
            }

            mounted = mountRestoreResult.Value.Locker;

            return Result.Ok(mounted);
        }

        /// <summary>
        /// Unlike GetLockerContainer, an existing mount is unmounted and mounted again, and the
        /// unmount's result is ignored. Only a successful remount is marked IsActive.
        /// </summary>
        public async Task<Result<MountLockerWithAccessResponse>> GetLockerWithAccess(Locker locker)
        {
            _mounter.StopUnmounting();

            if (IsMounted(locker.Path, out var mounted))
            {
                await _mounter.Unmount(mounted);
            }

            var mountRestoreResult = await MountLocker(locker);
            if (!mountRestoreResult.Success)
            {
                return mountRestoreResult;
            }

            mountRestoreResult.Value.Locker.IsActive = true;

            return mountRestoreResult;
        }

        /// <summary>
        /// Publish returns a task that is not awaited here, so unmounting starts without waiting
        /// for the message's handlers.
        /// </summary>
        public void ForceUnmountAll()
        {
            _mediator.Publish(new EvriLix.Cloud.Messages.ForceUnmountAllInitiated());

            _mounter.StopUnmounting();
            _mounter.UnmountAll();
        }

        /// <summary>
        /// The Locker is passed to the config reader, unlike the path-only overloads. A NotAMember
        /// failure also updates the locker's accessibility and clears its sync status before the
        /// failure event and message.
        /// </summary>
        private async Task<Result<MountLockerWithAccessResponse>> MountLocker(Locker locker)
        {
            var container = new LockerContainer(locker.Path);

            var result = await _configReader.Open(container.Path, container.EncryptedPath, locker);
            if (!result.Success)
            {
                if (result.FailReason == ContainerAccessFailReason.NotAMember)
                {
                    _trayLockerManager.UpdateLockerAccessibility(locker.LockerId, true);
                    _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.None);
                }

                _localLockerEventsService.LockerMountFailure(container.IsCloudLocker, result.FailReason);
                return Result.Fail<MountLockerWithAccessResponse>(GetContainerAccessFailMessage(result.FailReason));
            }

            var loadResult = await _mounter.Mount(container, result.Value);
            // A mount counts only if the mounter reports Ok and the registry then lists the path.
            // Either miss gives the generic FailedToMount text.
            if (loadResult != LockerLoadResult.Ok || !IsMounted(container.Path, out var mounted))
            {
                return Result.Fail<MountLockerWithAccessResponse>(Strings.FailedToMount);
            }

            return Result.Ok(new MountLockerWithAccessResponse(mounted, result.Value));
        }

        /// <summary>
        /// Opens the config without a Locker, reports failures by throwing MountException instead
        /// of returning a Result, and returns the mounter's load result as is.
        /// </summary>
        public async Task<LockerLoadResult> MountLocker(ILockerContainer lockerContainer, bool sendConfigData = false)
        {
            var accessResult = await _configReader.Open(lockerContainer.Path, lockerContainer.EncryptedPath, null);
            if (!accessResult.Success)
            {
                _localLockerEventsService.LockerMountFailure(lockerContainer.IsCloudLocker, accessResult.FailReason);
                throw new MountException(GetContainerAccessFailMessage(accessResult.FailReason));
            }
            return await _mounter.Mount(lockerContainer, accessResult.Value);
        }

        /// <summary>
        /// Returns the decrypted path, or null when the key chain needs a password, the mount is
        /// not Ok, the path is not registered afterwards, or anything throws, including the
        /// MountException from the overload it calls. A successful mount is marked active through
        /// SetActive(path, true, false).
        /// </summary>
        public async Task<string> MountLocker(string path)
        {
            try
            {
                if (_keyChainLockService.NeedsPassword())
                {
                    return null;
                }

                var result = await MountLocker(new LockerContainer(path));
                if (result != LockerLoadResult.Ok)
                {
                    return null;
                }

                if (!IsMounted(path, out var mounted))
                {
                    return null;
                }

                _mounter.SetActive(path, true, false);

                return mounted.DecryptedPath;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Casts to the concrete Mounter, so another IMounter implementation throws
        /// InvalidCastException here. Unlike MountLocker, no mount-failure event is raised.
        /// </summary>
        public async Task<LockerLoadResult> UnsafeMountLocker(ILockerContainer lockerContainer)
        {
            var accessResult = await _configReader.Open(lockerContainer.Path, lockerContainer.EncryptedPath, null);
            if (!accessResult.Success)
            {
                throw new MountException(GetContainerAccessFailMessage(accessResult.FailReason));
            }

            return await ((Mounter)_mounter).UnsafeMountNoFilenameEncryption(lockerContainer, accessResult.Value);
        }

        public void UnmountInactive()
        {
            UnmountInactive(_mounter);
        }

        /// <summary>
        /// Pushes the method itself, not a call, so the runner decides when UnmountAllInactive
        /// runs.
        /// </summary>
        private static void UnmountInactive(IMounter mounter)
        {
            _unmountQueue.Push(mounter.UnmountAllInactive);
        }

        public async Task<Locker> GetLockerFromLockerPath(string containerPath) => await GetLockerFromLockerPath(new LockerContainer(containerPath));

        /// <summary>
        /// Needs the container's encrypted directory to exist, and reports both a missing directory
        /// and a failed config read as a plain Exception.
        /// </summary>
        private async Task<Locker> GetLockerFromLockerPath(LockerContainer lockerContainer)
        {
            if (!IO.DirectoryExists(lockerContainer.EncryptedPath))
            {
                throw new Exception("Directory 'encrypted' not found.");
            }

            var result = await _configReader.Open(lockerContainer.Path, lockerContainer.EncryptedPath, null);

            if (!result.Success)
            {
                throw new Exception(GetContainerAccessFailMessage(result.FailReason));
            }

            return result.Value.Locker;
        }

        /// <summary>
        /// An already-mounted container counts as mountable without reading its config. Otherwise
        /// the config must open, and the failure text is the one from
        /// GetContainerAccessFailMessage.
        /// </summary>
        public async Task<Result> CheckMountability(ILockerContainer lockerContainer)
        {
            var mounted = _lockerMountInfoManager.IsMounted(lockerContainer);
            if (mounted)
            {
                return Result.Ok();
            }

            var accessResult = await _configReader.Open(lockerContainer.Path, lockerContainer.EncryptedPath, null);
            if (!accessResult.Success)
            {
                return Result.Fail(GetContainerAccessFailMessage(accessResult.FailReason));
            }

            return Result.Ok();
        }

        /// <summary>
        /// Both config decode versions share one message, and any reason not listed falls back to a
        /// generic text.
        /// </summary>
        private string GetContainerAccessFailMessage(ContainerAccessFailReason reason)
        {
            return reason switch
            {
                ContainerAccessFailReason.NotAMember => "This Locker container is not shared with you",
                ContainerAccessFailReason.FailedToDecodeConfigV1 or ContainerAccessFailReason.FailedToDecodeConfigV2
                    => "Locker container configuration is corrupted or in unsupported format",
                ContainerAccessFailReason.ConfigInvalidSignature => "Locker configuration has invalid signature",
                ContainerAccessFailReason.FailedToReadConfig => Strings.LockerConfigReadError,
                _ => "Failed to open this Locker container"
            };
        }

        /// <summary>
        /// Returns true when the folder is gone or was never there. A cloud locker's parent folder
        /// is deleted rather than the locker path itself.
        /// </summary>
        public async Task<bool> DeleteLocker(Locker locker, bool removeFromLockers = true)
        {
            try
            {
                var unmountResult = await _mounter.ForceUnmount(locker.Path);
                if (!unmountResult)
                {
                    return false;
                }

                var isDeleted = false;
                var tryCount = 0;
                // Up to five attempts with a one-second wait before each retry. If all fail, the
                // fifth exception is rethrown after about four seconds of waiting, at 0, 1, 2, 3
                // and 4 s.
                const int tries = 5;
                while (!isDeleted)
                {
                    tryCount++;
                    try
                    {
                        if (tryCount > 1)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }

                        IO.DeleteDirectory(locker.IsCloudLocker() ? IO.GetParent(locker.Path) : locker.Path, true);
                        isDeleted = true;
                    }
                    catch (System.IO.DirectoryNotFoundException)
                    {
                        // An already-missing folder counts as deleted, so a second delete of the
                        // same locker still succeeds.
                        isDeleted = true;
                    }
                    catch (Exception)
                    {
                        if (tryCount == tries)
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The outer catch also receives exceptions from ForceUnmount. The call still
                // returns true unless the encrypted folder exists and has content.
                var dataDir = IO.PathCombine(locker.Path, "encrypted");
                if (IO.DirectoryExists(dataDir) && !IO.DirectoryIsEmpty(dataDir))
                {
                    return false;
                }
            }
            finally
            {
                // The finally block runs on every exit, including the early return after a failed
                // unmount, so with removeFromLockers the locker leaves the list whatever is
                // returned.
                if (removeFromLockers)
                {
                    _trayLockerManager.UpdateLockerSyncStatus(locker, LockerStatus.None);
                    _trayLockerManager.RemoveLocker(locker);
                }
            }

            return true;
        }

        /// <summary>
        /// IsRestoring stays set for the whole restore and is cleared even if it throws. The
        /// returned result is the restore's own result; the later mount and unmount do not change
        /// it.
        /// </summary>
        private async Task<Result> RestoreLocker(Locker locker, ItemContainerKeys item)
        {
            locker.IsRestoring = true;

            try
            {
                var result = await _lockerContainerCreator.Restore(locker, item, false);
                if (result.Success)
                {
                    var mountResult = await MountLocker(locker);
                    if (mountResult.Success)
                    {
                        await _mounter.Unmount(mountResult.Value.Locker);
                    }
                }

                return result;
            }
            finally
            {
                locker.IsRestoring = false;
            }
        }

        /// <summary>
        /// A locker that is not mounted counts as success. An inactive one is only unmounted. An
        /// active one is marked inactive, unmounted, and then another locker is requested through
        /// OpenLocker.
        /// </summary>
        public async Task<Result> UnmountAndMountNext(Locker locker)
        {
            if (!IsMounted(locker.Path, out var mounted) || mounted == null)
            {
                return Result.Ok();
            }

            if (!mounted.IsActive)
            {
                var result = await _mounter.Unmount(mounted);
                if (!result)
                {
                    return Result.Fail(Strings.LockerUnmountFailedTryAgain);
                }

                return Result.Ok();
            }

            mounted.IsActive = false;

            if (!await _mounter.Unmount(mounted))
            {
                return Result.Fail(Strings.LockerUnmountFailedTryAgain);
            }

            var lockerToLoad = LockerToLoad(locker);
            if (lockerToLoad != null)
            {
                OpenLocker?.Invoke(this, new OpenLockerWithSourceRequest(lockerToLoad, LockerSource.Mounter));
            }

            return Result.Ok();
        }

        /// <summary>
        /// Splits the lockers into those of the same cloud type and those of the other type, each
        /// sorted with LockersComparer. When this is the only locker of its type, the first of the
        /// other type is returned, or null if there is none. Otherwise the next locker of its type
        /// is returned, or the previous one if it is last. For example, with same-type lockers [A,
        /// B, C], A gives B and C gives B.
        /// </summary>
        private Locker LockerToLoad(Locker locker)
        {
            var soughtLockers = _trayLockerManager.Lockers
                .Where(r => r.IsCloudLocker() != locker.IsCloudLocker())
                .OrderBy(r => r, new LockersComparer())
                .ToArray();

            var lockersOfGlobalType = _trayLockerManager.Lockers
                .Where(r => r.IsCloudLocker() == locker.IsCloudLocker())
                .OrderBy(r => r, new LockersComparer())
                .ToArray();

            if (lockersOfGlobalType.Length == 1)
            {
                // default here is 0 for both the length test and the index, so this is the first
                // element or null.
                return soughtLockers.Length == default ? default : soughtLockers[default];
            }

            var index = Array.FindIndex(lockersOfGlobalType, r => r.Path.EqualsIgnoringCase(locker.Path));
            // A path that is not found gives index -1, which selects the first element when there
            // are at least two.
            return index < lockersOfGlobalType.Length - 1 ? lockersOfGlobalType[index + 1] : lockersOfGlobalType[index - 1];
        }

        public Task<bool> IsLockerInUse(ILockerContainer lockerContainer) => _mounter.IsLockerInUse(lockerContainer);

        /// <summary>
        /// An unmounted path answers with an empty string rather than null.
        /// </summary>
        public Task<string> Handle(GetMountedLockerPathMessage request, CancellationToken cancellationToken) => Task.FromResult(GetMounted(request.Path)?.DecryptedPath ?? string.Empty);
    }
}
