/*
 * Declares a processor that exposes a ShouldProcess check and a method that updates a given
 * Bugsnag report.
 */
using System.Collections.Immutable;

using Bugsnag.Payload;

using EvriLix.Shared.Core;

namespace EvriLix.Logging
{
    internal interface IBugsnagReportProcessor
    {
        bool ShouldProcess();

        void UpdateReport(Report report);
    }
}
