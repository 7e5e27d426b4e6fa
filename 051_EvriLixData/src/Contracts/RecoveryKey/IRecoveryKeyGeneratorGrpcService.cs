/*
 * Contract for generating a recovery key asynchronously, either on account creation or on
 * recreation.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.RecoveryKey
{
    public interface IRecoveryKeyGeneratorGrpcService
    {
        Task GenerateRecoveryOnCreation();
        Task GenerateRecoveryOnRecreation();
    }
}
