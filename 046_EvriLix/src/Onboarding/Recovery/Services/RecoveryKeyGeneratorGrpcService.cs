/*
 * Exposes the recovery key screen as a gRPC service. A creation request opens RecoveryViewModel in
 * first-time mode, and a recreation request opens it in update mode.
 */
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Data.Contracts.RecoveryKey;
using EvriLix.Onboarding.Recovery.ViewModels;
using System.Threading.Tasks;

namespace EvriLix.Onboarding.Recovery.Services
{
    public class RecoveryKeyGeneratorGrpcService
        : IGrpcService<IRecoveryKeyGeneratorGrpcService>, IGrpcServiceBuilder, IRecoveryKeyGeneratorGrpcService
    {
        private readonly RecoveryViewModel _recoveryViewModel;

        public RecoveryKeyGeneratorGrpcService(RecoveryViewModel recoveryViewModel)
        {
            _recoveryViewModel = recoveryViewModel;
        }

        /// <summary>
        /// Returns the view model's task, so the caller's await ends once the activation messages
        /// are published.
        /// </summary>
        public Task GenerateRecoveryOnCreation()
        {
            return _recoveryViewModel.ShowOnRecoveryCreation();
        }

        public Task GenerateRecoveryOnRecreation()
        {
            return _recoveryViewModel.ShowOnRecoveryUpdate();
        }
    }
}
