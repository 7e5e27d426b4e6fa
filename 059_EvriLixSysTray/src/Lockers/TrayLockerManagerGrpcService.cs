/*
 * Exposes a refresh to gRPC callers. RefreshLockers sends the current list again through
 * ITrayLockerManager without changing it.
 */
using System.Threading.Tasks;
using Autofac;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Vault;


namespace EvriLix.SysTray.Lockers
{
    public class TrayLockerManagerGrpcService : ITrayLockerManagerGrpcService
    {
        private readonly ITrayLockerManager _trayLockerManager;

        public TrayLockerManagerGrpcService(ITrayLockerManager trayLockerManager)
        {
            _trayLockerManager = trayLockerManager;
        }

        public Task RefreshLockers()
        {
            return _trayLockerManager.RefreshLockers();
        }
    }
}
