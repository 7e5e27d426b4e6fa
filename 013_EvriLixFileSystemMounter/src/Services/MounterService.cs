/*
 * Exposes locker mounting as a gRPC service: checking mountability, looking up lockers, reporting
 * mount state, mounting and unmounting. Most calls first ask the keychain lock service whether a
 * password is needed, and if so return a KeyChainLocked result without touching the locker.
 * Mounting is delegated to the mounter helper. The helper's IsMounted is then queried again to
 * fill the returned MountResult, and the mounter sets the locker's active flag. Unmount instead
 * finds the locker through the mount info manager and hands it to the mounter.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.FileSystem.Mounter.Interfaces;
using EvriLix.FileSystem.Shared.Structure.Locker;
using EvriLix.SystemBase.Utils;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.FileSystem.Mounter.Services
{
    [AppScope(Scope.Mounter, true, AppUsing.Implicit)]
    public class MounterService : IGrpcService<IMounterService>, IMounterService
    {
        private readonly IMounterHelper _mounterHelper;
        private readonly IMounter _mounter;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IKeyChainLockService _keyChainLockService;
        private readonly ILockerMountInfoManager _lockerMountInfoManager;

        public MounterService(
            IMounterHelper mounterHelper,
            IMounter mounter,
            IKeyChainManager keyChainManager,
            IKeyChainLockService keyChainLockService,
            ILockerMountInfoManager lockerMountInfoManager)
        {
            _mounterHelper = mounterHelper;
            _mounter = mounter;
            _keyChainLockService = keyChainLockService;
            _lockerMountInfoManager = lockerMountInfoManager;
            _keyChainManager = keyChainManager;
        }

        public async Task<Result> IsLockerMountable(string path)
        {
            // Mountability needs an unlocked keychain and a keychain that has been set. If either
            // check fails, the caller gets a failed Result, not an exception.
            if (_keyChainLockService.NeedsPassword() || !_keyChainManager.IsKeyChainSet())
            {
                return Result.Fail("Keychain is not set.");
            }

            var container = new LockerContainer(path);

            return await _mounterHelper.CheckMountability(container);
        }

        public async Task<MountResult> GetLocker(string path)
        {
            // Unlike IsLockerMountable, this checks only the lock state, not whether a keychain is
            // set.
            if (_keyChainLockService.NeedsPassword())
            {
                return new MountResult(false, LockerLoadResult.KeyChainLocked, string.Empty, path, false);
            }

            var locker = await _mounterHelper.GetLockerFromLockerPath(path);

            var containerResult = await _mounterHelper.GetLockerContainer(locker);

            // On failure the MountResult carries empty paths plus the container's error message,
            // so the caller can tell the reason.
            if (!containerResult.Success)
            {
                return new MountResult(false, LockerLoadResult.Error, string.Empty, string.Empty, false, containerResult.Error);
            }

            return new MountResult(containerResult.Value.IsMounted, LockerLoadResult.Success, containerResult.Value.DecryptedPath, containerResult.Value.Path, containerResult.Value.IsActive);
        }

        public async Task<LockerRequest> GetLockerFromPath(string path)
        {
            var locker = await _mounterHelper.GetLockerFromLockerPath(path);

            return new LockerRequest(locker, false);
        }

        public Task<MountResult> IsMounted(string path)
        {
            if (_keyChainLockService.NeedsPassword())
            {
                return Task.FromResult(new MountResult(false, LockerLoadResult.KeyChainLocked, string.Empty, path, false));
            }

            // The answer comes back synchronously through the out container. When the path is not
            // mounted, the null-conditional fallbacks give an empty decrypted path and an inactive
            // flag.
            bool mounted = _mounterHelper.IsMounted(path, out var container);

            return Task.FromResult(new MountResult(mounted, LockerLoadResult.Success, container?.DecryptedPath ?? string.Empty, path, container?.IsActive ?? false));
        }

        public async Task<MountResult?> Mount(string path, bool isActive)
        {
            try
            {
                if (_keyChainLockService.NeedsPassword())
                {
                    return new MountResult(false, LockerLoadResult.KeyChainLocked, string.Empty, path, false);
                }

                var lockerContainer = new LockerContainer(path);
                // Success needs both a Success load result and the helper then reporting the path
                // as mounted. That second check also supplies the container whose paths and flags
                // are returned.
                var mountResult = await _mounterHelper.MountLocker(lockerContainer, false);
                if (mountResult != LockerLoadResult.Success || !_mounterHelper.IsMounted(path, out var outputContainer))
                {
                    return new MountResult(false, LockerLoadResult.Error, string.Empty, path, false);
                }

                // The active flag is set only after the mount is confirmed, so a failed mount
                // leaves it unchanged.
                _mounter.SetActive(path, isActive, false);

                return new MountResult(outputContainer.IsMounted, mountResult, outputContainer.DecryptedPath, outputContainer.Path, outputContainer.IsActive);
            }
            catch (Exception)
            {
                // Any exception gives null rather than a MountResult, so callers must handle a
                // null reply apart from a failed mount.
                return null;
            }
        }

        public async Task<bool> Unmount(string path)
        {
            // If the mount info manager does not report the path as mounted, the method returns
            // false without calling the mounter.
            if (_lockerMountInfoManager.IsMounted(path, out ILockerContainer locker))
            {
                return await _mounter.Unmount(locker!);
            }
            return false;
        }

        public async Task<MountResult?> MountUnsafe(string path, bool isActive)
        {
            try
            {
                if (_keyChainLockService.NeedsPassword())
                {
                    return new MountResult(false, LockerLoadResult.KeyChainLocked, string.Empty, path, false);
                }

                var lockerContainer = new LockerContainer(path);

                // This follows the same sequence as Mount, but goes through UnsafeMountLocker,
                // which takes only the container.
                var result = await _mounterHelper.UnsafeMountLocker(lockerContainer);

                if (result != LockerLoadResult.Success || !_mounterHelper.IsMounted(path, out var outputContainer))
                {
                    return new MountResult(false, LockerLoadResult.KeyChainLocked, string.Empty, path, false);
                }

                _mounter.SetActive(path, isActive, false);

                return new MountResult(outputContainer.IsMounted, result, outputContainer.DecryptedPath, outputContainer.Path, outputContainer.IsActive);
            }
            catch (Exception)
            {
                // As in Mount, exceptions turn into a null result instead of propagating.
                return null;
            }
        }
    }
}
