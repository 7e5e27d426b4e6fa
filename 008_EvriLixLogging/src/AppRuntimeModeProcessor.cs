/*
 * Adds the app's current runtime mode, as text, to every Bugsnag report's metadata under one fixed
 * key.
 */
using Bugsnag.Payload;
using EvriLix.Shared;

namespace EvriLix.Logging;

class AppRuntimeModeProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        report.Event.Metadata["App runtime mode"] = AppModeReader.GetAppMode().ToString();
    }
}
