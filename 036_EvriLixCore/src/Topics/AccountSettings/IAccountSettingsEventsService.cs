/*
 * Declares async events, paired as enabled and disabled, for each account setting toggle: auto
 * lock, anonymous data, biometrics, client auto start, minimized launch, double-click download and
 * MFA.
 */
using System.Threading.Tasks;

namespace EvriLix.Core.Topics.AccountSettings
{
    public interface IAccountSettingsEventsService
    {
        #region SEPARATOR Auto Lock

        /// <summary>
        /// Only the auto lock enable event carries a value, the ulong timeout; its disable
        /// counterpart and every other toggle event take none.
        /// </summary>
        Task AutoLockEnabled(ulong timeout);
        Task AutoLockDisabled();

        #endregion

        #region Anonymous Data

        Task AnonymousDataEnabled();
        Task AnonymousDataDisabled();

        #endregion

        #region Use Biometrics

        Task UseBiometricsEnabled();
        Task UseBiometricsDisabled();

        #endregion

        #region Start Client

        Task AutoStartClientEnabled();
        Task AutoStartClientDisabled();

        #endregion

        #region Keep Minimized

        Task LaunchAppMinimizedEnabled();
        Task LaunchAppMinimizedDisabled();

        #endregion

        #region Double Click to Download

        Task DownloadOnDoubleClickEnabled();
        Task DownloadOnDoubleClickDisabled();

        #endregion

        #region Use MFA 

        Task UseMfaEnabled();
        Task UseMfaDisabled();

        #endregion
    }
}
