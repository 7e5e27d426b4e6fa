/*
 * Exposes locker loading to other processes as an IPC gRPC service, where LoadLockers simply
 * awaits ILockersLoadService.LoadLockers.
 */
using Melranex.Communication.Ipc.Annotations;

using EvriLix.Core.Lockers;

using System.Threading.Tasks;

using EvriLix.Data.Tray.Contracts;

namespace EvriLix.SysTray.Utils
{

    public class LockersLoadGrpcService : IGrpcService<ILockersLoadGrpcService>, ILockersLoadGrpcService
    {
        private readonly ILockersLoadService _lockersLoadService;

        public LockersLoadGrpcService(ILockersLoadService lockersLoadService)
        {
            _lockersLoadService = lockersLoadService;
        }

        public async Task LoadLockers()
        {
            await _lockersLoadService.LoadLockers();
        }
    }
}
