/*
 * Contract whose asynchronous calls each bring up one screen of the sign-in flow: login, creating,
 * entering or resetting a master password, key-retrieval failure, logout progress and login-info
 * updates.
 */
using System.Threading.Tasks;

namespace EvriLix.Data.Contracts.Auth
{
    public interface IAuthScreenActivatorGrpcService
    {
        Task ActivateLoginScreen();
        Task ActivateFailedToRetrieveKeysScreen();
        Task ActivateCreateMasterPasswordScreen();
        Task ActivateContinueAccountCreationOnWebScreen();
        Task ActivateEnterMasterPasswordScreen();
        Task ActivateResetMasterPasswordScreen();
        Task ActivateLoggingOutProgressScreen();
        Task ShowLegacyKeysNotMigratedScreen();
        Task ActivateUpdatingLoginInfoScreen();
    }
}
