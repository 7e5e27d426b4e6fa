/*
 * Report middleware that always applies and writes the current app runtime mode, as text, into the
 * event metadata.
 */
using Bugsnag.Payload;
using EvriLix.Logging.Bugsnag.Contracts;
using EvriLix.Shared;

namespace EvriLix.Logging.Bugsnag.Middleware;

class AppRuntimeModeProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess()
    {
        return true;
    }

    public void UpdateReport(Report report)
    {
        report.Event.Metadata["App runtime mode"] = AppModeReader.GetAppMode().ToString();
    }
}
