/*
 * Sets a custom grouping hash so reports group by exception class, callsite and an error-specific
 * code rather than by stack trace. A callsite stored in the exception's Data takes priority.
 * Without one, HTTP errors group by a recorded caller file and status code, and every other
 * exception keeps the default grouping.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using Bugsnag.Payload;

namespace EvriLix.Logging;

class ReportGrouping : IBugsnagReportProcessor
{
    public bool ShouldProcess() => true;

    public void UpdateReport(Report report)
    {
        System.Exception? ex = report.OriginalException;
        if (ex is null)
            return;

        string errorClass = ex.GetType().FullName ?? ex.GetType().Name;

        if (ex.Data["ExceptionSourceType"] is string callsite)
        {
            // Example: an IOException with callsite X and HResult 0x80070020 gives
            // System.IO.IOException!X!0x20.
            report.Event.GroupingHash = BuildHash(errorClass, callsite, ex);
            return;
        }

        if (ex is HttpRequestException httpException)
        {
            // Fallback: source of throw for HTTP errors - better grouping when callsite not available.
            if (ex.Data["CallerFileName"] is string callerFile)
            {
                // This uses the short class name from nameof, unlike the full name used with a
                // callsite. Example: status 404 with caller file F gives
                // HttpRequestException!F!404. An HTTP error without CallerFileName keeps the
                // default grouping.
                report.Event.GroupingHash = httpException.StatusCode.HasValue
                    ? $"{nameof(HttpRequestException)}!{callerFile}!{(int)httpException.StatusCode.Value}"
                    : $"{nameof(HttpRequestException)}!{callerFile}";
            }

            return;
        }

        // Default grouping (by exception class + stack trace) is working fine for all the other cases
    }

    private static string BuildHash(string errorClass, string callsite, System.Exception ex)
    {
        string? discriminator = GetDiscriminator(ex);
        return discriminator == null
            ? errorClass + "!" + callsite
            : errorClass + "!" + callsite + "!" + discriminator;
    }

    /// <summary>
    /// Cases are tried in order. An HttpRequestException without a status code, or an
    /// ArgumentException with a null or empty ParamName, falls through to the inner exception's
    /// type name. With no inner exception the result is null, and the hash is just class!callsite.
    /// </summary>
    private static string? GetDiscriminator(System.Exception ex) =>
        ex switch
        {
            HttpRequestException e when e.StatusCode.HasValue => ((int)e.StatusCode.Value).ToString(),
            Win32Exception e => $"0x{e.NativeErrorCode:X}",
            COMException e => $"0x{e.HResult:X8}",
            IOException e => $"0x{e.HResult & 0xFFFF:X}", // low word: Win32 error code, e.g. 0x20=locked 0x2=notfound
            ArgumentException { ParamName.Length: > 0 } e => e.ParamName,
            _ => ex.InnerException?.GetType().Name
        };
}
