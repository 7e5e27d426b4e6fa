/*
 * Turns account-management notifications (master-password creation and reset, recovery-key reset)
 * into analytics records. Each handler does its work synchronously and returns an already-finished
 * task. Depending on the handler, it fires a generic event through AnalyticsTriggers, reports a
 * status and trigger to the injected auth-events reporter, or does both. The reporter is the only
 * state the instance holds. No handler checks which calls came before it, so attempt, success and
 * failure reports are independent of each other.
 */
using System.Threading.Tasks;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.Auth;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Analytics;
using EvriLix.Core.Analytics.Enums;
using EvriLix.Core.Topics.AccountManagement;

using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Analytics.Services.Topics.AccountManagement
{
    public class AccountManagementEventsService : IGrpcService<IAccountManagementEventsService>, IAccountManagementEventsService
    {
        /// <summary>
        /// Injected reporter for structured auth events, stored as given and used by the creation
        /// and recovery handlers.
        /// </summary>
        private readonly IMooseAuthEventsService _mooseAuthEventsService;

        public AccountManagementEventsService(IMooseAuthEventsService mooseAuthEventsService)
        {
            _mooseAuthEventsService = mooseAuthEventsService;
        }

        public Task MasterPasswordCreateScreen()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Auth,
                AnalyticsAction.MasterPassCreateScreen);
            return Task.CompletedTask;
        }

        public Task MasterPasswordCreationAttempt()
        {
            // Creation attempts and failures go only to the reporter, with a user trigger; the
            // generic creation event is sent only on success.
            _mooseAuthEventsService.MasterPasswordCreation(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task MasterPasswordCreationFailureApp()
        {
            _mooseAuthEventsService.MasterPasswordCreation(DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task MasterPasswordCreationSuccess()
        {
            // The generic event fires before the reporter call, so if FireEvent throws, the
            // reporter record is never made.
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.Auth,
                AnalyticsAction.MasterPassCreateSuccess);
            _mooseAuthEventsService.MasterPasswordCreation(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task ResetRecoveryKeyAttempt()
        {
            // Recovery-key reset handlers use only generic events; nothing reaches the reporter.
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage,
                AnalyticsAction.ResetRecoveryKeyIntent);

            return Task.CompletedTask;
        }

        public Task ResetRecoveryKeySuccess()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage,
                AnalyticsAction.ResetRecoveryKeySuccess);

            return Task.CompletedTask;
        }

        public Task ForgotMasterPasswordClick()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage,
                AnalyticsAction.ResetMasterPassIntent);

            return Task.CompletedTask;
        }

        public Task ResetMasterPasswordAttempt()
        {
            // A reset attempt is reported only to the reporter, with a fixed user trigger.
            _mooseAuthEventsService.MasterPasswordRecovery(DalnerioEventStatus.DalnerioEventStatusAttempt, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task ResetMasterPasswordSuccess()
        {
            AnalyticsTriggers.FireEvent(
                AnalyticsCategory.RecoveryKeyManage, 
                AnalyticsAction.ResetMasterPassSuccess);
            _mooseAuthEventsService.MasterPasswordRecovery(DalnerioEventStatus.DalnerioEventStatusSuccess, DalnerioEventTrigger.DalnerioEventTriggerUser);
            return Task.CompletedTask;
        }

        public Task ResetMasterPassowrdFailureApp()
        {
            // Passes true, so MooseHelper.GetEventTrigger is asked for the app-case trigger.
            ResetMasterPasswordFailure(true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Public and synchronous, unlike the task-returning handlers. The status is fixed to a
        /// runtime-exception failure, and only the trigger depends on isApp through
        /// MooseHelper.GetEventTrigger.
        /// </summary>
        public void ResetMasterPasswordFailure(bool isApp)
        {
            _mooseAuthEventsService.MasterPasswordRecovery(DalnerioEventStatus.DalnerioEventStatusFailureDueToRuntimeException, MooseHelper.GetEventTrigger(isApp));
        }
    }
}
