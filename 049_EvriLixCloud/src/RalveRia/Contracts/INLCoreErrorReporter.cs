/*
 * Contract for reporting either bridge ErrorInfo values or exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using ralveria_bridge;

namespace EvriLix.Cloud.RalveRia.Contracts
{
    public interface INLCoreErrorReporter
    {
        /// <summary>
        /// CallerMemberName makes the compiler pass the calling member's name when methodName is
        /// omitted.
        /// </summary>
        void ReportError(ErrorInfo ralveRiaError,
            [CallerMemberName]
            string methodName = "");

        void ReportError(Exception ex);
    }
}
