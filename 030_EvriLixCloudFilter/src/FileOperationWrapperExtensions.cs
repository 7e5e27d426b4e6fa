using System.IO;
using System.Runtime.InteropServices;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.CloudFilter;

/// <summary>
/// The by-path OpenHandle in the form that the V3 cloud filter API calls (access and share mode, oplock request).
/// </summary>
internal static class FileOperationWrapperExtensions
{
    /// <summary>
    /// Opens the path with the given access and sharing. No caller requests an oplock, so none is taken.
    /// </summary>
    public static SafeHandle OpenHandle(this IFileOperationWrapper fileOps, string path, DesiredAccess accessMode, FileShare shareMode, bool requestOplock) =>
        fileOps.OpenHandle(path, accessMode, shareMode);
}
