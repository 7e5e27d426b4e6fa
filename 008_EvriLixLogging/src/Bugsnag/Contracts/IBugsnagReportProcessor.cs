/*
 * Contract for report middleware: says whether it applies, and updates reports.
 */
using Bugsnag.Payload;

namespace EvriLix.Logging.Bugsnag.Contracts;

interface IBugsnagReportProcessor
{
    bool ShouldProcess();
    void UpdateReport(Report report);
}
