using System.Runtime.InteropServices;
using EvriLix.Shared.Data;

namespace EvriLix.Shared;

public static class SafeHandleExtensions
{
    /// <summary>
    /// Takes a reference on the handle, so it is not released while the returned reference lives.
    /// </summary>
    public static SafeHandleReference GetReference(this SafeHandle handle) => new(handle);
}
