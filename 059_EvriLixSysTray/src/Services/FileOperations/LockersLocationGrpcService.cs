/*
 * Serves the IPC request to move lockers by awaiting ILockersLocationService.ChangeLockersLocation
 * with the destination and returning its FileOperationResult as it comes back.
 */
using System.Threading.Tasks;

using Melranex.Communication.Ipc.Annotations;

using EvriLix.Core.Contracts;
using EvriLix.Data.Models;

namespace EvriLix.SysTray.Services.FileOperations {
    public class LockersLocationGrpcService : IGrpcService<ILockersLocationGrpcService>, ILockersLocationGrpcService {
        private readonly ILockersLocationService _lockersLocationService;

        public LockersLocationGrpcService(ILockersLocationService lockersLocationService) {
            _lockersLocationService = lockersLocationService;
        }

        public async Task<FileOperationResult> MoveLockers(string source, string destination) {
            return await _lockersLocationService.ChangeLockersLocation(destination);
        }
    }
}
