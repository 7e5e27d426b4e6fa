/*
 * Records authentication lifecycle events (login, registration, logout, master-password unlock,
 * recovery-key screens) for analytics. Each public handler works synchronously and returns a
 * completed task. App and user variants of a handler share a private helper that takes a flag,
 * which MooseHelper maps to a trigger or failure status before the injected auth-events reporter
 * is called. Success paths usually also fire a generic AnalyticsTriggers event, while attempts and
 * failures mostly go only to the reporter. Screen and click handlers use generic events alone, and
 * the reporter is the only shared state.
 */
using System.Threading.Tasks;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.Auth;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.Common.RecoveryKeyEvents;

using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.Auth
{
    public class AuthEventsService : IGrpcService<IAuthEventsService>, IAuthEventsService, ICommonRecoveryKeyEvents
    {
        private readonly IMooseAuthEventsService _mooseAuthEventsService;

        public AuthEventsService(IMooseAuthEventsService mooseAuthEventsService)
        {
            _mooseAuthEventsService = mooseAuthEventsService;
        }

        /// <summary>
        /// LoginSuccessApp and LoginSuccessUser differ only in the flag passed to LoginSuccess:
        /// true for the app, false for the user.
        /// </summary>
        public Task LoginSuccessApp()
        {
            LoginSuccess(true);
            return Task.CompletedTask;
        }

        public Task LoginSuccessUser()
        {
            LoginSuccess(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The reporter call comes first, then the generic event; the flag affects only the
        /// trigger, never the generic event.
        /// </summary>
        private void LoginSuccess(bool isAppTrigger)
        {
            _mooseAuthEventsService.Login(DalnerioEventStatus.DalnerioEventStatusSuccess, MooseHelper.GetEventTrigger(isAppTrigger));
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Auth,
                AnalyticsAction.LoginSuccess);
        }

        public Task LoginFailureApp()
        {
            LoginFailure(true);
            return Task.CompletedTask;
        }

        public Task LoginFailureUser()
        {
            LoginFailure(false);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Login failures and attempts are sent only to the reporter and never raise generic
        /// events.
        /// </summary>
        private void LoginFailure(bool isAppTrigger)
        {
            _mooseAuthEventsService.Login(DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException, MooseHelper.GetEventTrigger(isAppTrigger));
        }

        public Task LoginAttemptApp()
        {
            LoginAttempt(true);
            return Task.CompletedTask;
        }

        public Task LoginAttemptUser()
        {
            LoginAttempt(false);
            return Task.CompletedTask;
        }

        private void LoginAttempt(bool isAppTrigger)
        {
            _mooseAuthEventsService.Login(DalnerioEventStatus.DalnerioEventStatusAttempt, MooseHelper.GetEventTrigger(isAppTrigger));
        }

        /// <summary>
        /// Registration is always reported with a user trigger; only success also fires the generic
        /// RegisterSuccess event, after the reporter call.
        /// </summary>
        public Task RegisterSuccess()
        {
            _mooseAuthEventsService.Registration(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerUser);
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Auth,
                AnalyticsAction.RegisterSuccess);
            return Task.CompletedTask;
        }

        public Task RegisterFailure()
        {
            _mooseAuthEventsService.Registration(DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task RegisterAttempt()
        {
            _mooseAuthEventsService.Registration(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task UserLogoutAttempt()
        {
            // Logout attempt and failure reach only the reporter, both with the user trigger.
            _mooseAuthEventsService.Logout(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task UserLogoutFailureApp()
        {
            _mooseAuthEventsService.Logout(DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        /// <summary>
        /// SysTray passes false and Client passes true as isMainApp, which ends up as the logout
        /// event label.
        /// </summary>
        public Task UserLogoutSuccessSysTray()
        {
            UserLogout(false);
            return Task.CompletedTask;
        }

        public Task UserLogoutSuccessClient()
        {
            UserLogout(true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// bool.ToString makes the label "True" for the client path and "False" for the system-tray
        /// path; the reporter call is identical for both.
        /// </summary>
        private void UserLogout(bool isMainApp)
        {
            _mooseAuthEventsService.Logout(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerUser);
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.LogoutAction,
                isMainApp.ToString());
        }

        public Task MasterPasswordEntryScreen()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.MasterPasswordEntryScreen);
            return Task.CompletedTask;
        }

        public Task MasterPassUnlockAttempt()
        {
            _mooseAuthEventsService.Unlock(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Here the generic event fires before the reporter call, the reverse of LoginSuccess, and
        /// the caller's isMainApp becomes a "True"/"False" label.
        /// </summary>
        public Task SuccessfulMasterPassUnlock(bool isMainApp)
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.MasterPassUnlockSuccess,
                isMainApp.ToString());
            _mooseAuthEventsService.Unlock(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Fires a generic event with a fixed label and a value of 1 when isMainApp is true, 0
        /// otherwise, then reports the failure with isAppStatus false.
        /// </summary>
        public Task FailedMasterPassUnlockUser(bool isMainApp)
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.MasterPassUnlockFail,
                "Invalid Password",
                isMainApp ? 1UL : 0UL);
            FailedMasterPassUnlock(false);
            return Task.CompletedTask;
        }

        public Task RecoveryKeyScreen()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage,
                AnalyticsAction.RecoveryKeyScreen);
            return Task.CompletedTask;
        }

        public Task RecoveryKeyCopy()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage,
                AnalyticsAction.RecoveryKeyCopy);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The app-failure path fires no generic event; it only passes true to
        /// FailedMasterPassUnlock.
        /// </summary>
        public Task FailedMasterPassUnlockApp()
        {
            FailedMasterPassUnlock(true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The flag picks the failure status through MooseHelper.GetFailureEventStatus, while the
        /// trigger stays user in both cases.
        /// </summary>
        private void FailedMasterPassUnlock(bool isAppStatus)
        {
            _mooseAuthEventsService.Unlock(MooseHelper.GetFailureEventStatus(isAppStatus), DalnerioEventTrigger.DalnerioEventTriggerUser);
        }

        public Task LockButtonClick()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.UserManage,
                AnalyticsAction.LockButtonClick);
            return Task.CompletedTask;
        }

        public Task EnterRecoveryKeySuccess()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage,
                AnalyticsAction.EnterRecoveryKeySuccess);
            return Task.CompletedTask;
        }

        public Task EnterRecoveryKeyScreen()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage,
                AnalyticsAction.EnterRecoveryKeyScreen);
            return Task.CompletedTask;
        }
    }
}
