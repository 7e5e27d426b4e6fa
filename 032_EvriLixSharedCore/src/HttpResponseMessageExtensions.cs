/*
 * Turns a failed HTTP response into an HttpRequestException whose Data carries the response body
 * and the calling file's name.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.CompilerServices;

namespace EvriLix.Shared.Core;

[ExcludeFromCallstackInBugsnag]
public static class HttpResponseMessageExtensions
{
    public static async Task EnsureSuccessStatusCodeWithErrorBody(
        this HttpResponseMessage message,
        [CallerFilePath] string callerFilePath = "")
    {
        var errorBody = string.Empty;
        try
        {
            if (message.IsSuccessStatusCode)
                return;

            // The body is read before EnsureSuccessStatusCode throws, so the catch block can
            // attach it.
            errorBody = await SafeGetErrorBody(message);

            message.EnsureSuccessStatusCode();
        }
        catch (Exception ex) when (ex is HttpRequestException)
        {
            ex.Data["RequestErrorBody"] = errorBody;
            // CallerFilePath is filled in by the compiler at each call site, so this names the
            // caller's source file.
            ex.Data["CallerFileName"] = Path.GetFileNameWithoutExtension(callerFilePath);

            throw;
        }
    }

    private static async Task<string> SafeGetErrorBody(HttpResponseMessage message)
    {
        try
        {
            return await message.Content.ReadAsStringAsync();
        }
        catch (Exception)
        {
            // Any read failure becomes this fixed text, so the status-code exception is still
            // thrown.
            return "An application error occured while trying to get the error body from the HttpResponseMessage.";
        }
    }
}
