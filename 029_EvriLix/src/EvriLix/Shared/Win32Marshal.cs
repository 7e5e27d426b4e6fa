using System;
using System.IO;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace EvriLix.Shared;

/// <summary>
/// Turns a Win32 error code into the exception that System.IO throws for it: a missing file or folder,
/// access denied, a sharing violation, or an IOException that carries the error as its HResult.
/// </summary>
internal static class Win32Marshal
{
    public static Exception GetExceptionForLastWin32Error(string path = "")
    {
        return GetExceptionForWin32Error((WIN32_ERROR)Marshal.GetLastPInvokeError(), path);
    }

    public static Exception GetExceptionForWin32Error(WIN32_ERROR error, string path = "")
    {
        var hResult = (int)(NativeExceptions.WIN32_FACILITY | (uint)error);
        var where = string.IsNullOrEmpty(path) ? string.Empty : $" Path: '{path}'.";
        switch (error)
        {
            case WIN32_ERROR.ERROR_FILE_NOT_FOUND:
                return new FileNotFoundException($"Could not find the file.{where}", path);
            case WIN32_ERROR.ERROR_PATH_NOT_FOUND:
                return new DirectoryNotFoundException($"Could not find a part of the path.{where}");
            case WIN32_ERROR.ERROR_ACCESS_DENIED:
                return new UnauthorizedAccessException($"Access to the path is denied.{where}");
            case WIN32_ERROR.ERROR_SHARING_VIOLATION:
                return new IOException($"The process cannot access the file because it is being used by another process.{where}", hResult);
            default:
                return new IOException($"{Marshal.GetPInvokeErrorMessage((int)error)}{where}", hResult);
        }
    }
}
