/*
 * Coordinates mounting, unmounting and lifecycle work for locker containers by combining an
 * IMounter, a ConfigurationManager that opens a container's configuration, and a cloud service
 * whose events are wired to this class's methods in the constructor. Mount paths open the
 * configuration first and then pass its value to the mounter. Open failures become user-facing
 * text through one switch. Requests to unmount inactive lockers are pushed onto a single static
 * LastTaskRunner that every instance and the static overload share.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Api.Contracts.Container;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.LockerConfig;
using EvriLix.Core.Models;
using EvriLix.Core.TaskRunner;
using EvriLix.Core.UserSession;
using EvriLix.Data;
using EvriLix.Data.Comparators;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Languages;
using EvriLix.FileSystem.Interfaces;
using EvriLix.FileSystem.Operations;
using EvriLix.FileSystem.Structure.Locker;
using EvriLix.Infrastructure.Config;
using EvriLix.Logging;
using Log = EvriLix.Logging.Log;
using EvriLix.FileSystem.LockerCreation;
using EvriLix.Analytics.Interfaces;
using EvriLix.SharedLib;

namespace EvriLix.FileSystem.Helpers
{
    public class MounterHelper : IMounterHelper
    {
        /// <summary>
        /// Raised only by UnmountAndMountNext, with LockerSource.HeaderCloudButton, to ask a
        /// listener to open a recent locker.
        /// </summary>
        public event EventHandler<OpenRecentWithSourceRequest> OpenLocker;
        /// <summary>
        /// Static, so the instance UnmountInActive and the static overload push onto the same
        /// runner.
        /// </summary>
        private static LastTaskRunner _unmountQueue = new LastTaskRunner();

        private readonly IMounter _mounter;
        private readonly ConfigurationManager _configurationManager;
        private readonly ICloudService _cloudService;
        private readonly LockerContainerCreator _lockerContainerCreator;
        private readonly CurrentUser _currentUser;

        private readonly IMooseAppContext _mooseAppContext;

        public MounterHelper(
            IMounter mounter,
            ConfigurationManager configurationManager,
            ICloudService cloudService,
            LockerContainerCreator lockerContainerCreator,
            CurrentUser currentUser,
            IMooseAppContext mooseAppContext
        )
        {
            _mounter = mounter;
            _configurationManager = configurationManager;
            _lockerContainerCreator = lockerContainerCreator;
            _cloudService = cloudService;

            // The cloud service drives mount, unmount, delete, restore, update and switch through
            // these handlers. The async lambdas wrap the task-returning methods so they can be
            // attached to the events.
            _cloudService.Mount += MountForCloudSync;
            _cloudService.Unmount += UnmountCloud;
            _cloudService.DeleteLocker += async (recent, removeFromRecents) => await DeleteLocker(recent, removeFromRecents);
            _cloudService.RestoreLocker += async (recent, guids) => await RestoreLocker(recent, guids);
            _cloudService.UpdateLocker += async (recent, config) => await UpdateLocker(recent, config);
            _cloudService.UnmountLockerAndMountNext += async (recent, hasToMountRecent) => await UnmountAndMountNext(recent, hasToMountRecent);

            _currentUser = currentUser;
            _mooseAppContext = mooseAppContext;
        }

        public async Task UnmountCloud(CloudOperationMountResponse e)
        {
            // IsActive is only overwritten when the response's activation time is not older than
            // the locker's Activated value. For example, ActivationTime 10 and Activated 12 leave
            // IsActive unchanged, so an older response cannot reset a newer activation.
            if (e.ActivationTime >= e.Locker.Activated)
            {
                e.Locker.IsActive = e.IsLockerActive;
            }

            // The pattern match completes the operation only when the id resolves to a cloud
            // operation; any other result is skipped.
            if (FileSystemManager.GetOperation(e.Operation.Id) is Data.Contracts.IFileCloudOperation operation)
            {
                await operation.Complete();
            }

            // Queued after completion, so inactive lockers, possibly including this one, are
            // unmounted through the shared runner.
            UnmountInActive();
        }

        public bool IsMounted(string path, out ILockerContainer locker)
        {
            return _mounter.IsMounted(path, out locker);
        }

        public async Task<bool> Unmount(ILockerContainer locker, bool forceUnmount = false)
        {
            return await _mounter.Unmount(locker, forceUnmount);
        }

        public async Task<bool> Unmount(string path, bool forceUnmount = false)
        {
            return await _mounter.Unmount(path, forceUnmount);
        }

        /// <summary>
        /// Ensures the locker is mounted, forces it active and starts a cloud sync. The response
        /// carries the IsActive value from before it was forced to true.
        /// </summary>
        private async Task<Result<CloudOperationMountResponse>> MountForCloudSync(Data.Recent recent)
        {
            var lockerResult = await GetLocker(recent);
            if (!lockerResult.Success)
            {
                return Result.Fail<CloudOperationMountResponse>(lockerResult.Error);
            }

            var wasActive = lockerResult.Value.IsActive;
            lockerResult.Value.IsActive = true;

            var operation = FileSystemManager.CloudSync(lockerResult.Value);

            return Result.Ok(new CloudOperationMountResponse(lockerResult.Value, operation, wasActive));
        }

        /// <summary>
        /// Reuses a container already mounted at the recent's path and mounts only when none is
        /// found. Like GetLockerWithAccess and ForceUnmountAll, it calls StopUnmounting before
        /// checking mount state.
        /// </summary>
        public async Task<Result<ILockerContainer>> GetLocker(Data.Recent recent)
        {
            _mounter.StopUnmounting();

            ILockerContainer locker;
            if (!_mounter.IsMounted(recent.Path, out locker))
            {
                var mountLockerResult = await MountLocker(recent);
                if (!mountLockerResult.Success)
                {
                    return Result.Fail<ILockerContainer>(mountLockerResult.Error);
                }

                locker = mountLockerResult.Value.Locker;
            }

            return Result.Ok(locker);
        }

        /// <summary>
        /// Unlike GetLocker, this always remounts. An existing mount is unmounted first, so the
        /// response carries the access value from a fresh configuration Open. The locker is marked
        /// active only on success.
        /// </summary>
        public async Task<Result<MountLockerWithAccessResponse>> GetLockerWithAccess(Data.Recent recent)
        {
            _mounter.StopUnmounting();

            ILockerContainer locker;
            if (_mounter.IsMounted(recent.Path, out locker))
            {
                await _mounter.Unmount(locker);
            }

            var mountLockerResult = await MountLocker(recent);
            if (!mountLockerResult.Success)
            {
                return mountLockerResult;
            }

            mountLockerResult.Value.Locker.IsActive = true;

            return mountLockerResult;
        }

        /// <summary>
        /// The cloud service is stopped before the mounter unmounts everything.
        /// </summary>
        public void ForceUnmountAll()
        {
            _cloudService.Stop();
            _mounter.StopUnmounting();
            _mounter.UnmountAll();
        }

        /// <summary>
        /// Success needs both a Success load result and a follow-up IsMounted hit. The container
        /// returned is the one the mounter reports for the path, not the LockerContainer created
        /// here.
        /// </summary>
        private async Task<Result<MountLockerWithAccessResponse>> MountLocker(Data.Recent recent)
        {
            var locker = new LockerContainer(recent.Path);
            var result = await _configurationManager.Open(locker.Path, locker.EncryptedPath, recent);

            if (!result.Success)
            {
                return Result.Fail<MountLockerWithAccessResponse>(GetContainerAccessFailMessage(result.FailReason, locker.IsCloudLocker));
            }

            var mountResult = await _mounter.Mount(locker, result.Value);
            if (mountResult == LockerLoadResult.Success && IsMounted(locker.Path, out var l))
            {
                return Result.Ok(new MountLockerWithAccessResponse(l, result.Value));
            }

            return Result.Fail<MountLockerWithAccessResponse>(Strings.FailedToMount);
        }

        /// <summary>
        /// Unlike the private overload, this throws on an Open failure instead of returning a
        /// Result. With sendConfigData set, it copies configuration details into the app context
        /// before mounting.
        /// </summary>
        public async Task<LockerLoadResult> MountLocker(ILockerContainer locker, bool sendConfigData = false)
        {
            var result = await _configurationManager.Open(locker.Path, locker.EncryptedPath);

            if (!result.Success)
            {
                throw new Exception(GetContainerAccessFailMessage(result.FailReason, locker.IsCloudLocker));
            }

            if (sendConfigData)
            {
                SetLockerContext(result);
            }

            return await _mounter.Mount(locker, result.Value);
        }

        /// <summary>
        /// The cast requires the concrete Mounter type; any other IMounter implementation makes it
        /// throw InvalidCastException.
        /// </summary>
        public async Task<LockerLoadResult> UnsafeMountLocker(ILockerContainer locker)
        {
            var result = await _configurationManager.Open(locker.Path, locker.EncryptedPath);

            if (!result.Success)
            {
                throw new Exception(GetContainerAccessFailMessage(result.FailReason, locker.IsCloudLocker));
            }

            return await ((Mounter)_mounter).UnsafeMountNoFilenameEncryption(locker, result.Value);
        }

        /// <summary>
        /// The crypt config version feeds both the cloud crypto version and the crypto config
        /// version. The shared flag is true only for more than one user; for example, Users.Count 2
        /// gives true and 1 gives false.
        /// </summary>
        private void SetLockerContext(ContainerAccessResult result)
        {
            _mooseAppContext.SetLockerIdValue(result.Value.Model.GUID.ToString());
            _mooseAppContext.SetCloudCryptoVersion(result.Value.CryptConfigVersion);
            _mooseAppContext.SetCryptoConfigVersionValue(result.Value.CryptConfigVersion);
            _mooseAppContext.SetConfigVersionValue(result.Value.Model.ConfigVersion);
            _mooseAppContext.SetIsSharedLockerValue(result.Value.Model.Users.Count > 1);
            _mooseAppContext.SetLockerTypeValue(result.Value.Recent.IsCloudLocker ? DalnerioLockerType.Cloud : DalnerioLockerType.Local);
        }

        public void UnmountInActive()
        {
            UnmountInActive(_mounter);
        }

        /// <summary>
        /// Only enqueues the call, so UnmountAllInactive runs later through the shared runner
        /// rather than inside this method.
        /// </summary>
        public static void UnmountInActive(IMounter mounter)
        {
            _unmountQueue.Push(() =>
            {
                return mounter.UnmountAllInactive();
            });
        }

        public async Task<Data.Recent> GetRecentFromLockerPath(string containerPath)
        {
            return await GetRecentFromLockerPath(new LockerContainer(containerPath));
        }

        public async Task<Data.Recent> GetRecentFromLockerPath(LockerContainer locker)
        {
            // The 'encrypted' directory must exist before the configuration is opened; otherwise
            // this throws without calling Open.
            if (!IO.DirectoryExists(locker.EncryptedPath))
            {
                throw new Exception("Directory 'encrypted' not found.");
            }
            var result = await _configurationManager.Open(locker.Path, locker.EncryptedPath);
            if (!result.Success)
            {
                throw new Exception(GetContainerAccessFailMessage(result.FailReason, locker.IsCloudLocker));
            }
            return result.Value.Recent;
        }

        /// <summary>
        /// An already-mounted locker reports success without reopening its configuration. Otherwise
        /// the tuple mirrors the Open result, with a message only on failure.
        /// </summary>
        public async Task<(bool IsSuccess, string ErrorMessage)> CheckMountability(ILockerContainer locker)
        {
            if (_mounter.IsMounted(locker))
            {
                return (true, string.Empty);
            }

            var result = await _configurationManager.Open(locker.Path, locker.EncryptedPath);

            if (!result.Success)
            {
                return (result.Success, GetContainerAccessFailMessage(result.FailReason, locker.IsCloudLocker));
            }

            return (result.Success, string.Empty);
        }

        /// <summary>
        /// Only a no-access failure on a non-cloud locker fires an analytics event. JSON and
        /// decryption failures share one message, and unlisted reasons fall through to a generic
        /// one.
        /// </summary>
        private string GetContainerAccessFailMessage(ContainerAccessFailReason reason, bool isCloudLocker)
        {
            switch (reason)
            {
                case ContainerAccessFailReason.UserHasNoAccessToContainer:
                    if (!isCloudLocker) AnalyticsTriggers.FireEvent(category: AnalyticsCategory.LOCKER,
                                                                         action: AnalyticsAction.YOU_ARE_NOT_PART_OF_THE_GROUP_ERROR);
                    return "This Locker container is not shared with you";
                case ContainerAccessFailReason.JsonDidNotDeserialise:
                    return "Locker container configuration is corrupted or in unsupported format";
                case ContainerAccessFailReason.InvalidSignature:
                    return "Locker configuration has invalid signature";
                case ContainerAccessFailReason.decryptionFailed:
                    return "Locker container configuration is corrupted or in unsupported format";
                default:
                    return "Failed to open this Locker container";
            }
        }

        /// <summary>
        /// A forced unmount is required first. Even on the early false return, the finally block
        /// still clears SyncStatus and removes the path from recents when removeFromRecents is set.
        /// </summary>
        public async Task<bool> DeleteLocker(Data.Recent locker, bool removeFromRecents = true)
        {
            try
            {
                if (!await _mounter.Unmount(locker.Path, true))
                {
                    return false;
                }

                var isDeleted = false;
                var tryCount = 0;
                // Allows up to five attempts, waiting one second before each attempt after the
                // first. A missing directory counts as deleted. The fifth failure is rethrown to
                // the outer catch.
                var tries = 5;
                while (!isDeleted)
                {
                    tryCount++;
                    try
                    {
                        if (tryCount > 1)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(1));
                        }

                        // For a cloud locker the parent of the locker path is deleted; a local
                        // locker deletes its own path.
                        IO.DeleteDirectory(locker.IsCloudLocker ? IO.GetParent(locker.Path) : locker.Path, true);

                        isDeleted = true;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        isDeleted = true;
                    }
                    catch (Exception)
                    {
                        if (tryCount == tries)
                            throw;
                    }
                }
            }
            catch (Exception)
            {
                // After the retries are exhausted, or after any other exception, the delete still
                // counts as done unless an 'encrypted' folder remains with content. For example,
                // an emptied 'encrypted' folder still returns true.
                var encryptedPath = IO.PathCombine(locker.Path, "encrypted");
                if (IO.DirectoryExists(encryptedPath) && !IO.DirectoryIsEmpty(encryptedPath))
                {
                    return false;
                }
            }
            finally
            {
                // Runs on every exit, including the false returns and the true return.
                if (removeFromRecents)
                {
                    locker.SyncStatus = LockerStatusEnum.None;
                    _currentUser.Settings.RemoveRecentPath(locker.Path, false, true);
                }
            }

            return true;
        }

        /// <summary>
        /// IsRestoring stays true for the whole restore and is reset in finally, even if an
        /// exception escapes. After a successful restore the locker is mounted and unmounted again.
        /// The outcome of that mount does not change the returned restore result.
        /// </summary>
        public async Task<Result> RestoreLocker(Data.Recent locker, ContainerGuids guids)
        {
            locker.IsRestoring = true;

            try
            {
                var result = await _lockerContainerCreator.Restore(locker, guids);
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
        /// A locker that is mounted and active, or whose files are in use, is handed to the cloud
        /// service, and a failure is returned. Otherwise the configuration is updated locally.
        /// </summary>
        public async Task<Result> UpdateLocker(Data.Recent locker, ContainerConfigAndShareListItems config)
        {
            var mounted = IsMounted(locker.Path, out var container);
            var synced = mounted && container.IsActive;

            if (!synced)
            {
                synced = await IsLockerInUse(container);
            }

            if (synced)
            {
                await _cloudService.UpdateLocker(locker, config);
                return Result.Fail("Locker is active");
            }

            // A mounted locker must be unmounted before its configuration is updated.
            if (mounted && !await _mounter.Unmount(container))
            {
                return Result.Fail("Failed to unmount");
            }

            return await _configurationManager.Update(locker, config);
        }

        /// <summary>
        /// Not mounted gives Ok, and in use gives a failure. An inactive mount is just unmounted.
        /// An active one is deactivated, unmounted, and then either the same recent or a neighbour
        /// chosen by LockerToLoad is requested through OpenLocker.
        /// </summary>
        public async Task<Result> UnmountAndMountNext(Data.Recent recent, bool hasToMountRecent = false)
        {
            bool mounted = IsMounted(recent.Path, out var container);

            if (!mounted || container == null)
                return Result.Ok();

            if (mounted && await IsLockerInUse(container))
                return Result.Fail(Strings.FilesInsideLockerAreInUse);

            if (!container.IsActive)
            {
                if (!await _mounter.Unmount(container))
                    return Result.Fail(Strings.LockerUnmountFailedTryAgain);

                return Result.Ok();
            }

            // Cleared before the unmount, so IsActive stays false even if the unmount then fails.
            container.IsActive = false;

            if (!await _mounter.Unmount(container))
                return Result.Fail(Strings.LockerUnmountFailedTryAgain);

            if (hasToMountRecent)
            {
                OpenLocker?.Invoke(this, new OpenRecentWithSourceRequest(recent, LockerSource.HeaderCloudButton));
                return Result.Ok();
            }

            var recentToMount = LockerToLoad(recent);

            if (recentToMount != null)
                OpenLocker?.Invoke(this, new OpenRecentWithSourceRequest(recentToMount, LockerSource.HeaderCloudButton));

            return Result.Ok();
        }


        /// <summary>
        /// Picks a locker of the same kind (cloud or local) from the recents sorted by
        /// RecentsComparer: the next one, or the previous one when the current locker is last. When
        /// the current locker is the only one of its kind, it returns the first of the other kind,
        /// or null if there is none.
        /// </summary>
        private Data.Recent LockerToLoad(Data.Recent locker)
        {
            var otherKindRecents = _currentUser.Settings.Recents.Where(r => r.IsCloudLocker != locker.IsCloudLocker)
                                                        .OrderBy(r => r, new RecentsComparer())
                                                        .ToList();

            var lockers = _currentUser.Settings.Recents.Where(r => r.IsCloudLocker == locker.IsCloudLocker)
                                                       .OrderBy(r => r, new RecentsComparer())
                                                       .ToList();


            if (lockers.Count() == 1)
            {
                if (otherKindRecents.Count > 0)
                    return otherKindRecents[0];

                return null;
            }

            // Example: with sorted lockers [A, B, C], current A (index 0) gives B and current C
            // (index 2) gives B. A path not found gives index -1, which is below Count - 1 and
            // selects lockers[0].
            var currentLockerIndex = lockers.FindIndex(0, r => r.Path.EqualsIgnoringCase(locker.Path));

            return currentLockerIndex < lockers.Count() - 1 ? lockers[currentLockerIndex + 1] : lockers[currentLockerIndex - 1];
        }

        /// <summary>
        /// Delegates directly to the mounter's in-use check.
        /// </summary>
        public Task<bool> IsLockerInUse(ILockerContainer locker)
        {
            return _mounter.IsLockerInUse(locker);
        }
    }
}
