/*
 * For HttpRequestException reports, copies a string stored under the exception's RequestErrorBody
 * data key into report metadata. Other exception types, or a missing or non-string value, leave
 * the report unchanged.
 */
using System.Net.Http;
using Bugsnag.Payload;

namespace EvriLix.Logging;

class HttpErrorBodyProcessor : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        if (report.OriginalException is not HttpRequestException httpRequestException)
        {
            return;
        }

        if (httpRequestException.Data["RequestErrorBody"] is string body)
        {
            report.Event.Metadata["HTTP response error body"] = body;
        }
    }
}
