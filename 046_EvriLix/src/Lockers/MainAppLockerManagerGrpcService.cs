/*
 * Exposes the main app's locker manager as a gRPC service: each incoming call for list
 * replacement, addition, update, removal or a path change is passed straight to
 * IMainAppLockerManager, whose own checks and events handle it. Calls that the manager runs
 * asynchronously return the manager's task unchanged, so the caller awaits the manager's own work.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;

namespace EvriLix.Lockers
{
    public class MainAppLockerManagerGrpcService : IMainAppLockerManagerGrpcService, IGrpcService<IMainAppLockerManagerGrpcService>, IGrpcServiceBuilder
    {
        private readonly IMainAppLockerManager _mainAppLockerManager;

        public MainAppLockerManagerGrpcService(IMainAppLockerManager mainAppLockerManager)
        {
            _mainAppLockerManager = mainAppLockerManager;
        }

        public Task UpdateLockers(LockerWithErrors[] lockers)
        {
            return _mainAppLockerManager.UpdateLockers(lockers);
        }

        public Task AddLocker(LockerWithErrors locker)
        {
            return _mainAppLockerManager.AddLocker(locker);
        }

        public Task UpdateLocker(LockerWithErrors locker)
        {
            return _mainAppLockerManager.UpdateLocker(locker);
        }

        public Task RemoveLocker(Guid lockerId)
        {
            // RemoveLocker is called through the ILockerManager type and runs synchronously; the
            // returned task is already complete.
            ILockerManager lockerManager = _mainAppLockerManager;
            lockerManager.RemoveLocker(lockerId);
            return Task.CompletedTask;
        }

        public Task NotifyLockerPathChanged(Guid lockerId, string oldPath, string newPath)
        {
            return _mainAppLockerManager.NotifyLockerPathChanged(lockerId, oldPath, newPath);
        }
    }
}
