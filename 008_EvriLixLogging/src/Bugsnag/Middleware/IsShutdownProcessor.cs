/*
 * Report middleware that always applies and records, as text, whether application shutdown is in
 * progress when the report is updated.
 */
using Bugsnag.Payload;
using EvriLix.Logging.Bugsnag.Contracts;
using EvriLix.Shared;

namespace EvriLix.Logging.Bugsnag.Middleware;

class IsShutdownProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess()
    {
        return true;
    }

    public void UpdateReport(Report report)
    {
        report.Event.Metadata["Is application shutdown in progress"] = AppLifecycleInformation.IsAppShutdownInProgress.ToString();
    }
}
