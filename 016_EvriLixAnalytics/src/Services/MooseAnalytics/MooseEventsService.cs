/*
 * Shared base for the analytics event services. Each subclass method names a native send function
 * and its arguments, and SendAnalytics gates that call on the user's stats-sharing setting before
 * handing it to the inherited CallMooseFunction. The setting is read through the injected
 * IUserSettingsManager on every call, so turning sharing on or off takes effect for the next event
 * without rebuilding the service. Subclasses pass LogSendingAnalyticsFailure as the failure
 * action, which gives them a common error log line.
 */
using System;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Contracts;

namespace EvriLix.Analytics.Services.MooseAnalytics
{
    public class MooseEventsService : MooseAnalyticsServiceBase
    {
        /// <summary>
        /// Injected once and only read; within this class it is the only input to the share
        /// decision in every SendAnalytics overload.
        /// </summary>
        private readonly IUserSettingsManager _userSettingsManager;

        public MooseEventsService(IUserSettingsManager userSettingsManager)
        {
            _userSettingsManager = userSettingsManager;
        }

        /// <summary>
        /// Matches the Action&lt;Exception&gt; shape that SendAnalytics expects, so subclasses can
        /// pass it as a method group; it writes an error log with the exception attached.
        /// </summary>
        protected void LogSendingAnalyticsFailure(Exception ex)
        {
            Logger.Error("Failed passing moose analytics to sqlite", ex);
        }

        /// <summary>
        /// Zero-argument form. When GetShareStats returns false, func is never invoked and
        /// ShareStatsDisabled is returned; when it returns true, the result is whatever
        /// CallMooseFunction produces for func.
        /// </summary>
        protected AnalyticsAppResult SendAnalytics(
            Func<uint> func,
            Action<Exception> failureAction)
        {
            return !_userSettingsManager.GetShareStats()
                ? AnalyticsAppResult.ShareStatsDisabled
                : CallMooseFunction(
                    func,
                    failureAction);
        }

        /// <summary>
        /// Overloads exist for zero, one, three, four, five, eight and eleven arguments, all with
        /// the same check-then-call shape. The generic types are inferred from the native method
        /// group, so a send function with another argument count matches none of them and needs an
        /// overload of its own here.
        /// </summary>
        protected AnalyticsAppResult SendAnalytics<T1>(
            Func<T1, uint> func,
            T1 param1,
            Action<Exception> failureAction)
        {
            return !_userSettingsManager.GetShareStats()
                ? AnalyticsAppResult.ShareStatsDisabled
                : CallMooseFunction(
                    func,
                    param1,
                    failureAction);
        }

        /// <summary>
        /// Argument expressions at the call site are evaluated before the share check here, so any
        /// work or exceptions in them happen even when sharing is off and this returns
        /// ShareStatsDisabled.
        /// </summary>
        protected AnalyticsAppResult SendAnalytics<T1, T2, T3, T4, T5>(
            Func<T1, T2, T3, T4, T5, uint> func,
            T1 param1,
            T2 param2,
            T3 param3,
            T4 param4,
            T5 param5,
            Action<Exception> failureAction)
        {
            return !_userSettingsManager.GetShareStats()
                ? AnalyticsAppResult.ShareStatsDisabled
                : CallMooseFunction(
                    func,
                    param1,
                    param2,
                    param3,
                    param4,
                    param5,
                    failureAction);
        }

        protected AnalyticsAppResult SendAnalytics<T1, T2, T3, T4>(
            Func<T1, T2, T3, T4, uint> func,
            T1 param1,
            T2 param2,
            T3 param3,
            T4 param4,
            Action<Exception> failureAction)
        {
            return !_userSettingsManager.GetShareStats()
                ? AnalyticsAppResult.ShareStatsDisabled
                : CallMooseFunction(
                    func,
                    param1,
                    param2,
                    param3,
                    param4,
                    failureAction);
        }

        /// <summary>
        /// Used by the locker management service, whose methods each pass eight values.
        /// </summary>
        protected AnalyticsAppResult SendAnalytics<T1, T2, T3, T4, T5, T6, T7, T8>(
            Func<T1, T2, T3, T4, T5, T6, T7, T8, uint> func,
            T1 param1,
            T2 param2,
            T3 param3,
            T4 param4,
            T5 param5,
            T6 param6,
            T7 param7,
            T8 param8,
            Action<Exception> failureAction)
        {
            return !_userSettingsManager.GetShareStats()
                ? AnalyticsAppResult.ShareStatsDisabled
                : CallMooseFunction(
                    func,
                    param1,
                    param2,
                    param3,
                    param4,
                    param5,
                    param6,
                    param7,
                    param8,
                    failureAction);
        }

        protected AnalyticsAppResult SendAnalytics<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(
            Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, uint> func,
            T1 param1,
            T2 param2,
            T3 param3,
            T4 param4,
            T5 param5,
            T6 param6,
            T7 param7,
            T8 param8,
            T9 param9,
            T10 param10,
            T11 param11,
            Action<Exception> failureAction)
        {
            return !_userSettingsManager.GetShareStats()
                ? AnalyticsAppResult.ShareStatsDisabled
                : CallMooseFunction(
                    func,
                    param1,
                    param2,
                    param3,
                    param4,
                    param5,
                    param6,
                    param7,
                    param8,
                    param9,
                    param10,
                    param11,
                    failureAction);
        }

        protected AnalyticsAppResult SendAnalytics<T1, T2, T3>(
            Func<T1, T2, T3, uint> func,
            T1 param1,
            T2 param2,
            T3 param3,
            Action<Exception> failureAction)
        {
            return !_userSettingsManager.GetShareStats()
                ? AnalyticsAppResult.ShareStatsDisabled
                : CallMooseFunction(
                    func,
                    param1,
                    param2,
                    param3,
                    failureAction);
        }
    }
}
