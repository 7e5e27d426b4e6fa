/*
 * Copies the suppressed-occurrence count, which BugsnagErrorLogger stores as an int in the
 * exception's Data, into report metadata. Reports without that entry are unchanged.
 */
using Bugsnag.Payload;

namespace EvriLix.Logging;

class ThrottleSkipProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        if (report.OriginalException?.Data["ThrottledOccurrencesSkipped"] is int skipped)
        {
            report.Event.Metadata["Throttled occurrences skipped"] = skipped;
        }
    }
}
