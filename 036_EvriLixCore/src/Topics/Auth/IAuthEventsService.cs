/*
 * Declares async auth events for registration, login, logout, master password unlock and recovery
 * key entry, on top of the inherited recovery key screen and copy events.
 */
using System.Threading.Tasks;

using EvriLix.Core.Topics.Common.RecoveryKeyEvents;

namespace EvriLix.Core.Topics.Auth
{
    public interface IAuthEventsService : ICommonRecoveryKeyEvents
    {
        //  Register

        Task RegisterSuccess();
        Task RegisterFailure();
        Task RegisterAttempt();

        //  Login 

        Task LoginSuccessApp();
        /// <summary>
        /// Login success, failure and attempt each come in App and User variants.
        /// </summary>
        Task LoginSuccessUser();
        Task LoginFailureApp();
        Task LoginFailureUser();
        Task LoginAttemptApp();
        Task LoginAttemptUser();

        //  Logout 

        Task UserLogoutAttempt();
        Task UserLogoutFailureApp();
        Task UserLogoutSuccessSysTray();
        Task UserLogoutSuccessClient();

        //  UnlockLocker 

        Task SuccessfulMasterPassUnlock(bool isMainApp);
        Task FailedMasterPassUnlockApp();
        Task FailedMasterPassUnlockUser(bool isMainApp);
        Task LockButtonClick();
        Task MasterPasswordEntryScreen();

        //  LockerRecoveryKeyEntryScreen 

        Task EnterRecoveryKeySuccess();
        Task EnterRecoveryKeyScreen();

        Task MasterPassUnlockAttempt();
    }
}
