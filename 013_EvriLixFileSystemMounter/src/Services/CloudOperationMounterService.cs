/*
 * Prepares a locker's container for a cloud sync and tears it down afterwards. MountForCloudSync
 * resolves the container through the mounter helper, marks it active, starts a sync operation on
 * the file system manager and returns the container, the operation and the container's earlier
 * active flag together. UnmountCloud later looks the operation up by its id, completes it if it is
 * a cloud operation, and then asks the helper to unmount inactive containers.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Core.Models;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileSystem.Mounter.Services
{
    [AppScope(Scope.ProcessSingleton, isChildScope: true, appUsing: AppUsing.FileSystemMounter)]
    public class CloudOperationMounterService : ICloudOperationMounterService
    {
        private readonly IMounterHelper _mounterHelper;
        private readonly IFileSystemManager _fileSystemManager;
        

        public CloudOperationMounterService(IMounterHelper mounterHelper, IFileSystemManager fileSystemManager)
        {
            _fileSystemManager = fileSystemManager;
            _mounterHelper = mounterHelper;
        }

        public async Task<Result<CloudOperationMountResponse>> MountForCloudSync(Locker locker)
        {
           var lockerContainerResult = await _mounterHelper.GetLockerContainer(locker);
            if (!lockerContainerResult.Success)
            {
                // A failed container lookup is passed on with its error, and no sync is started.
                return Result.Fail<CloudOperationMountResponse>(lockerContainerResult.Error);
            }

            // The flag is read before the next line overwrites it, so the response carries the
            // container's state from before this mount.
            var returnToInactiveState = lockerContainerResult.Value.IsActive;
            lockerContainerResult.Value.IsActive = true;

            var cloudOperation = _fileSystemManager.CloudSync(lockerContainerResult.Value);
            var response = new CloudOperationMountResponse(lockerContainerResult.Value, cloudOperation, returnToInactiveState);
            return Result.Ok(response);
        }

        public async Task UnmountCloud(Guid cloudOperationId)
        {
            if (_fileSystemManager.GetOperation(cloudOperationId) is IFileCloudOperation cloudOperation)
            {
                await cloudOperation.Complete();
            }

            // This runs even when the id matches no cloud operation, so inactive containers are
            // unmounted on every call.
            _mounterHelper.UnmountInactive();
        }
    }
}
