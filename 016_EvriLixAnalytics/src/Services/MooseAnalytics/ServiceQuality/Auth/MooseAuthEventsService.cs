/*
 * Records authorization events by passing each call to the inherited SendAnalytics helper along
 * with a send function imported statically from moosedalneriocsharp. Every method passes the same
 * arguments in the same order: the send function, -1, the caller's event status and trigger, and
 * LogSendingAnalyticsFailure. Each returns SendAnalytics' result unchanged. The methods differ
 * only in which send function they pass.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.Auth;
using EvriLix.Core.Contracts;
using static moosedalneriocsharp;

namespace EvriLix.Analytics.Services.MooseAnalytics.ServiceQuality.Auth
{
    /// <summary>
    /// Declares no fields of its own, so adding an event means one more method with the same
    /// argument order and a different send function.
    /// </summary>
    public class MooseAuthEventsService : MooseEventsService, IMooseAuthEventsService
    {
        /// <summary>
        /// The settings manager goes straight to MooseEventsService, which supplies SendAnalytics
        /// and LogSendingAnalyticsFailure to these methods.
        /// </summary>
        public MooseAuthEventsService(IUserSettingsManager userSettingsManager)
            : base(userSettingsManager)
        {
        }

        public AnalyticsAppResult CloudKeysGeneration(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        )
        {
            // Keep the argument order as function, -1, status, trigger, callback, since
            // SendAnalytics receives these values by position and every method here relies on the
            // same order.
            return SendAnalytics(
                dalnerio_send_serviceQuality_authorization_cloudKeyGen,
                -1,
                eventStatus,
                eventTrigger,
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult Login(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return SendAnalytics(
                dalnerio_send_serviceQuality_authorization_login,
                -1,
                eventStatus,
                eventTrigger,
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult Logout(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return SendAnalytics(
                dalnerio_send_serviceQuality_authorization_logout,
                -1,
                eventStatus,
                eventTrigger,
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult MasterPasswordCreation(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        )
        {
            return SendAnalytics(
                dalnerio_send_serviceQuality_authorization_masterpassCreate,
                -1,
                eventStatus,
                eventTrigger,
                LogSendingAnalyticsFailure
            );
        }

        public AnalyticsAppResult MasterPasswordRecovery(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        )
        {
            return SendAnalytics(
                dalnerio_send_serviceQuality_authorization_masterpassRecover,
                -1,
                eventStatus,
                eventTrigger,
                LogSendingAnalyticsFailure
            );
        }

        /// <summary>
        /// Unlock is wired to the masterpassUnlock send function, so an unlock is reported as a
        /// master password unlock event.
        /// </summary>
        public AnalyticsAppResult Unlock(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return SendAnalytics(
                dalnerio_send_serviceQuality_authorization_masterpassUnlock,
                -1,
                eventStatus,
                eventTrigger,
                LogSendingAnalyticsFailure
            );
        }

        /// <summary>
        /// Registration uses the register send function; as in the other methods, its result code
        /// reaches the caller unchanged.
        /// </summary>
        public AnalyticsAppResult Registration(DalnerioEventStatus eventStatus, DalnerioEventTrigger eventTrigger)
        {
            return SendAnalytics(
                dalnerio_send_serviceQuality_authorization_register,
                -1,
                eventStatus,
                eventTrigger,
                LogSendingAnalyticsFailure
            );
        }
    }
}
