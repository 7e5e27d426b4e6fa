/*
 * Copies an error body stored under RequestErrorBody in an HttpRequestException's Data into report
 * metadata.
 */
using System.Net.Http;
using Bugsnag.Payload;
using EvriLix.Logging.Bugsnag.Contracts;

namespace EvriLix.Logging.Bugsnag.Middleware;

class HttpErrorBodyProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess()
    {
        return true;
    }

    public void UpdateReport(Report report)
    {
        if (report.OriginalException is not HttpRequestException httpException)
        {
            return;
        }

        // Only a string value is copied; a missing key or non-string value leaves metadata
        // unchanged.
        if (httpException.Data["RequestErrorBody"] is string errorBody)
        {
            report.Event.Metadata["HTTP response error body"] = errorBody;
        }
    }
}
