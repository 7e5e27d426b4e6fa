/*
 * Contract for authorization events: cloud key generation, login, logout, master password creation
 * and recovery, unlock, and registration. Each method takes only an event status and an event
 * trigger, and returns an AnalyticsAppResult that callers can compare against Success.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces.MooseAnalytics.ServiceQuality.Auth
{
    public interface IMooseAuthEventsService
    {
        AnalyticsAppResult CloudKeysGeneration(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        );

        AnalyticsAppResult Login(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        );

        AnalyticsAppResult Logout(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        );

        AnalyticsAppResult MasterPasswordCreation(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        );

        AnalyticsAppResult MasterPasswordRecovery(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        );

        /// <summary>
        /// The shown implementation sends Unlock through the master password unlock function, so
        /// this is a master password unlock event.
        /// </summary>
        AnalyticsAppResult Unlock(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        );

        AnalyticsAppResult Registration(
            DalnerioEventStatus eventStatus,
            DalnerioEventTrigger eventTrigger
        );
    }
}
