/*
 * Wraps calls into the moose native library so that each call yields an AnalyticsAppResult and a
 * failed call is logged instead of stopping the caller. Each CallMooseFunction overload passes the
 * delegate, its arguments, WRAPPER_EXCEPTION and the failure action to MethodHelper.Execute. It
 * maps the returned uint through ResultHelper.ParseAnalyticsAppResult and then hands the result to
 * LogNotSuccessfulResult. The overloads differ only in how many arguments the wrapped function
 * takes, and the shared static Logger is their only state.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.LibMoose;
using EvriLix.Core.Functional.Helpers;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using System;

namespace EvriLix.Analytics.Services
{
    /// <summary>
    /// Base service for moose analytics.
    /// CallMooseFunction(f) use for any user calls for sending events or sequences.
    /// LogNotSuccessfulResult(r) use only for setters/getters call functions, which no need to fall application, if failed resultCode
    /// </summary>
    public class MooseAnalyticsServiceBase
    {
        /// <summary>
        /// Logger object
        /// </summary>
        protected static readonly IMelranexLogger Logger = MelranexLoggerInitializer.GetInstance();

        /// <summary>
        /// Uses for handle any exception, when calls moose_* functions
        /// </summary>
        private const UInt32 WRAPPER_EXCEPTION = int.MaxValue - 1;

        /// <summary>
        /// Call moose function.
        /// Wrapper for handling and logging exceptions.
        /// </summary>
        /// <param name="func">Function, which will be called.</param>
        /// <param name="failureAction">Action ehich be called when call functio failed</param>
        /// <returns></returns>
        protected static AnalyticsAppResult CallMooseFunction(Func<UInt32> func, Action<Exception> failureAction)
        {
            // The raw uint is never returned, because ResultHelper turns any value not defined in
            // AnalyticsAppResult into Unknown, so callers only ever compare against enum members.
            var result = ResultHelper.ParseAnalyticsAppResult(MethodHelper.Execute(func, WRAPPER_EXCEPTION, failureAction));
            // The warning carries the name of the method the delegate points to, so a failure can
            // be traced to the native call rather than to this wrapper.
            LogNotSuccessfulResult(result, func.Method.Name);
            return result;
        }

        /// <summary>
        /// Taking the arguments separately lets func be the native method itself, so
        /// func.Method.Name in the warning names that method; wrapping the call in a lambda would
        /// log the lambda's name instead.
        /// </summary>
        protected static AnalyticsAppResult CallMooseFunction<T1>(Func<T1, UInt32> func, T1 param1, Action<Exception> failureAction)
        {
            var result = ResultHelper.ParseAnalyticsAppResult(MethodHelper.Execute(func, param1, WRAPPER_EXCEPTION, failureAction));
            LogNotSuccessfulResult(result, func.Method.Name);
            return result;
        }

        /// <summary>
        /// This overload follows the same steps for five-argument functions. When adding another
        /// arity, keep WRAPPER_EXCEPTION and failureAction after the parameters, as in the Execute
        /// calls here.
        /// </summary>
        protected static AnalyticsAppResult CallMooseFunction<T1, T2, T3, T4, T5>(Func<T1, T2, T3, T4, T5, UInt32> func, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, Action<Exception> failureAction)
        {
            var result = ResultHelper.ParseAnalyticsAppResult(MethodHelper.Execute(func, param1, param2, param3, param4, param5, WRAPPER_EXCEPTION, failureAction));
            LogNotSuccessfulResult(result, func.Method.Name);
            return result;
        }

        protected static AnalyticsAppResult CallMooseFunction<T1, T2, T3, T4>(Func<T1, T2, T3, T4, UInt32> func, T1 param1, T2 param2, T3 param3, T4 param4, Action<Exception> failureAction)
        {
            var result = ResultHelper.ParseAnalyticsAppResult(MethodHelper.Execute(func, param1, param2, param3, param4, WRAPPER_EXCEPTION, failureAction));
            LogNotSuccessfulResult(result, func.Method.Name);
            return result;
        }

        protected static AnalyticsAppResult CallMooseFunction<T1, T2, T3, T4, T5, T6, T7, T8>(Func<T1, T2, T3, T4, T5, T6, T7, T8, UInt32> func, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, Action<Exception> failureAction)
        {
            var result = ResultHelper.ParseAnalyticsAppResult(MethodHelper.Execute(func, param1, param2, param3, param4, param5, param6, param7, param8, WRAPPER_EXCEPTION, failureAction));
            LogNotSuccessfulResult(result, func.Method.Name);
            return result;
        }

        protected static AnalyticsAppResult CallMooseFunction<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>(Func<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, UInt32> func, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8, T9 param9, T10 param10, T11 param11, Action<Exception> failureAction)
        {
            var result = ResultHelper.ParseAnalyticsAppResult(MethodHelper.Execute(func, param1, param2, param3, param4, param5, param6, param7, param8, param9, param10, param11, WRAPPER_EXCEPTION, failureAction));
            LogNotSuccessfulResult(result, func.Method.Name);
            return result;
        }

        protected static AnalyticsAppResult CallMooseFunction<T1, T2, T3>(Func<T1, T2, T3, UInt32> func, T1 param1, T2 param2, T3 param3, Action<Exception> failureAction)
        {
            var result = ResultHelper.ParseAnalyticsAppResult(MethodHelper.Execute(func, param1, param2, param3, WRAPPER_EXCEPTION, failureAction));
            LogNotSuccessfulResult(result, func.Method.Name);
            return result;
        }

        protected static void LogNotSuccessfulResult(AnalyticsAppResult result, string methodName)
        {
            // Success and ShareStatsDisabled both count as normal outcomes, and every other value,
            // Unknown included, falls through to the warning.
            if (result == AnalyticsAppResult.Success || result == AnalyticsAppResult.ShareStatsDisabled)
            {
                return;
            }
            // The warning is written only to the file scope and nothing is thrown, so setter and
            // getter failures do not stop the application, and the caller decides what to do with
            // the returned result.
            Logger.Warning($"When calling method - {methodName}, moose library returned unsuccess result - {result}", null, MelranexLoggerScope.File);
        }

    }
}
