/*
 * Records in every report's metadata whether application shutdown was in progress when the report
 * was built, as the text True or False.
 */
using Bugsnag.Payload;
using EvriLix.Shared;

namespace EvriLix.Logging;

class IsShutdownProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        report.Event.Metadata["Is application shutdown in progress"] = AppLifecycleInformation.IsAppShutdownInProgress.ToString();
    }
}
