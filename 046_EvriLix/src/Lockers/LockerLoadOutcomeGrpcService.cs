/*
 * Receives locker-load results as a gRPC service and drives the connection-error view: a failed
 * load shows it, and a successful load hides it only while it is shown, so repeated successes
 * leave it untouched.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.ConnectionError.Interfaces;
using EvriLix.Core.Lockers;

namespace EvriLix.Lockers
{
    public class LockerLoadOutcomeGrpcService : IGrpcService<ILockerLoadOutcomeGrpcService>, IGrpcServiceBuilder, ILockerLoadOutcomeGrpcService
    {
        private readonly IConnectionErrorViewModel _connectionErrorViewModel;

        public LockerLoadOutcomeGrpcService(IConnectionErrorViewModel connectionErrorViewModel)
        {
            _connectionErrorViewModel = connectionErrorViewModel;
        }

        public void HandleLockerLoadFailed()
        {
            _connectionErrorViewModel.Show();
        }

        public void HandleLockerLoadSucceeded()
        {
            if (_connectionErrorViewModel.IsShown())
            {
                _connectionErrorViewModel.Hide();
            }
        }
    }
}
