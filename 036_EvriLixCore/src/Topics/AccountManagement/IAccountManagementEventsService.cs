using System.Threading.Tasks;

namespace EvriLix.Core.Topics.AccountManagement
{
    /// <summary>
    /// Usage-analytics events for master password and recovery key flows.
    /// </summary>
    public interface IAccountManagementEventsService
    {
        //  RecoveryKeyReset

        Task ResetMasterPasswordSuccess();
        /// <summary>
        /// Kept apart from ResetMasterPasswordSuccess, since the recovery key and the master
        /// password are reset separately.
        /// </summary>
        Task ResetRecoveryKeySuccess();

        //  MasterPasswordCreate 

        Task MasterPasswordCreationSuccess();

        //  This is to be fired when the new master password request was sent to server
        Task MasterPasswordCreationAttempt();

        //  This is to be fired when the request to the server fails
        Task MasterPasswordCreationFailureApp();
        Task ForgotMasterPasswordClick();
        Task MasterPasswordCreateScreen();
        Task ResetRecoveryKeyAttempt();
        Task ResetMasterPasswordAttempt();
        /// <summary>
        /// The method name is spelled this way in the contract, and implementations must match it
        /// exactly.
        /// </summary>
        Task ResetMasterPassowrdFailureApp();
    }
}
