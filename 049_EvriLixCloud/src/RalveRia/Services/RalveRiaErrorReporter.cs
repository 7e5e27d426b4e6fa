/*
 * Forwards errors to the injected Bugsnag logger, turning a native ErrorInfo into a
 * RalveRiaResultErrorException tagged with a method name.
 */
using System;
using System.Runtime.CompilerServices;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Shared.Contracts;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Services
{
    internal class RalveRiaErrorReporter : INLCoreErrorReporter
    {
        private readonly IBugsnagErrorLogger _bugsnagErrorLogger;

        public RalveRiaErrorReporter(IBugsnagErrorLogger bugsnagErrorLogger)
        {
            _bugsnagErrorLogger = bugsnagErrorLogger;
        }

        /// <summary>
        /// When no methodName is given, the compiler fills in the caller's member name, so the
        /// report names the method that received the error.
        /// </summary>
        public void ReportError(ErrorInfo ralveRiaError,
                                    [CallerMemberName] string methodName = "")
        {
            _bugsnagErrorLogger.Error(new RalveRiaResultErrorException(methodName, ralveRiaError));
        }

        public void ReportError(Exception ex)
        {
            _bugsnagErrorLogger.Error(ex);
        }
    }
}
