using System.Reflection;
using EvriLix.Shared.Data;

namespace EvriLix.Authentication;

internal static class ApiConstants
{
    /// <summary>
    /// The X-EvriLix-Client header's value that the sign-in requests send: this Windows client, the running app's
    /// version and the Windows release (see EvriLixClientHeader).
    /// </summary>
    public static readonly string CLIENT_HEADER_VALUE = EvriLixClientHeader.Create(
        "windows",
        (Assembly.GetEntryAssembly() ?? typeof(ApiConstants).Assembly).GetName().Version);
}
