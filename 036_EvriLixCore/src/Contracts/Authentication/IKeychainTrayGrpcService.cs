using System.Threading.Tasks;

using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts.Authentication
{
    /// <summary>
    /// Key chain calls that the main app makes on the tray; passwords and recovery keys go as raw bytes.
    /// </summary>
    public interface IKeychainTrayGrpcService
    {
        Task<bool> IsKeyChainSet();
        Task LockKeyChain();
        Task<Result> CreateKeyChainOnRecoveryKeySaved(byte[] recoveryKey);
        Task<Result> UpdateKeychainWithNewRecoveryKey(byte[] recoveryKey);
        Task<Result> ValidateRecoveryKey(byte[] recoveryKey);
        Task<Result> CreateMasterPassword(byte[] password);
        Task<Result> UnlockKeyChainForNewRecoveryKey(byte[] password);
        Task<Result> UnlockKeyChain(byte[] password);
        Task<Result> ResetMasterPassword(byte[] password);
    }
}
