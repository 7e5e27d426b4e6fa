/*
 * Sets a custom grouping hash from exception type and throw site. Exceptions tagged with
 * ExceptionSourceType get "type!callsite", plus a discriminator from GetDiscriminator when one
 * exists. Untagged HttpRequestExceptions carrying CallerFileName get a hash built from the short
 * type name, the file and any status code. Any other exception keeps Bugsnag's default grouping.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using Bugsnag.Payload;
using EvriLix.Logging.Bugsnag.Contracts;

namespace EvriLix.Logging.Bugsnag.Middleware;

// Bugsnag groups by stack trace, so unique backend responses all land in one dashboard bucket
class ReportGrouping : IBugsnagReportProcessor
{
    public bool ShouldProcess()
    {
        return true;
    }

    public void UpdateReport(Report report)
    {
        System.Exception? exception = report.OriginalException;
        if (exception is null)
        {
            // e.g. .NET unhandled exceptions have no OriginalException
            return;
        }

        string errorClass = exception.GetType().FullName ?? exception.GetType().Name;

        // set by UnhandledExceptionHandlerAttribute on the ExceptionContext at known throw sites
        if (exception.Data["ExceptionSourceType"] is string callsite)
        {
            report.Event.GroupingHash = BuildHash(errorClass, callsite, exception);
            return;
        }

        // fallback for uncatchable stream/client failures that bypass the component pipeline entirely
        if (exception is HttpRequestException && exception.Data["CallerFileName"] is string callerFileName)
        {
            if (exception is HttpRequestException httpRequestException && httpRequestException.StatusCode.HasValue)
            {
                // For example, a 404 from caller file X gives "HttpRequestException!X!404".
                report.Event.GroupingHash = $"{nameof(HttpRequestException)}!{callerFileName}!{(int)httpRequestException.StatusCode.Value}";
            }
            else
            {
                report.Event.GroupingHash = $"{nameof(HttpRequestException)}!{callerFileName}";
            }
        }
    }

    private static string BuildHash(string errorClass, string callsite, System.Exception ex)
    {
        string? discriminator = GetDiscriminator(ex);
        return discriminator is null
            ? $"{errorClass}!{callsite}"
            : $"{errorClass}!{callsite}!{discriminator}";
    }

    private static string? GetDiscriminator(System.Exception ex)
    {
        // Checks run in order and the first match wins; an HttpRequestException without a status,
        // or an ArgumentException without a parameter name, falls through to the later checks.
        if (ex is HttpRequestException { StatusCode: { } httpStatus })
        {
            return ((int)httpStatus).ToString();
        }

        if (ex is Win32Exception win32)
        {
            return $"0x{win32.NativeErrorCode:X}";
        }

        if (ex is COMException com)
        {
            // X8 pads to eight hex digits, so an HResult of 0x1F prints as "0x0000001F".
            return $"0x{com.HResult:X8}";
        }

        if (ex is IOException io)
        {
            // Only the low 16 bits are kept, so an HResult of 0x80070020 gives "0x20".
            return $"0x{io.HResult & 0xFFFF:X}";
        }

        if (ex is ArgumentException { ParamName.Length: > 0 } argEx)
        {
            return argEx.ParamName;
        }

        // Null when there is no inner exception, which yields the two-part hash.
        return ex.InnerException?.GetType().Name;
    }
}
