/*
 * Sends developer log entries, each with a level, a numeric code and a message, to the native
 * Moose library, loading its DLLs on first use. Every exception, including one thrown while
 * loading, is returned as WrapperCaughtException.
 */
using System;
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;

namespace EvriLix.Analytics.LibMoose
{
    public class AnalyticsLogger : IAnalyticsLogger
    {
        private bool _init;

        public AnalyticsAppResult LogErrorToAnalyticsByCode(DalnerioLogLevel logLevel, int errorCode, string message)
        {
            try
            {
                ValidateInit();

                message = message ?? string.Empty;

                return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_send_developer_logging_log(errorCode, logLevel, message));
            }
            catch (Exception)
            {
                return AnalyticsAppResult.WrapperCaughtException;
            }
        }

        private void ValidateInit()
        {
            if (!_init)
            {
                MooseLibraryLoader.LoadDlls();

                // The flag is set only after LoadDlls returns, so a failed load is tried again on
                // the next log call.
                _init = true;
            }
        }
    }
}
