using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using EvriLix.Shared.Enums;
using Windows.Win32.Foundation;

namespace EvriLix.Shared.Extensions;

/// <summary>
/// Extension wrappers for native exceptions.
/// </summary>
public static class NativeExceptions
{
    // https://learn.microsoft.com/en-US/windows/win32/cfapi/cloud-files-api-portal
    public const uint WIN32_FACILITY = 0x80070000;
    /// <summary>
    /// Keeps the low 16 bits, where a Win32 error sits inside an HRESULT.
    /// </summary>
    public const uint WIN32_ERROR_CODE_MASK = 0x0000FFFF;

    /// <summary>
    /// Checks if hResult of a <see cref="COMException"/> represents a CF API win32 error code.
    /// </summary>
    public static bool IsCfApiError(this COMException exception)
    {
        var code = (uint) exception.HResult;

        // check that it is a win32 error
        if ((code & WIN32_FACILITY) != WIN32_FACILITY) return false;

        var slotWinResult = code & WIN32_ERROR_CODE_MASK;

        // The boxed value is a uint, so CfApiError must have uint as its underlying type, or
        // Enum.IsDefined throws.
        return Enum.IsDefined(typeof(CfApiError), slotWinResult);
    }

    /// <summary>
    /// Obtains a <see cref="CfApiError"/> from hResult of <see cref="COMException"/>.
    /// </summary>
    public static CfApiError AsCfApiError(this COMException exception)
    {
        var code = (uint) exception.HResult;

        // check that it is a win32 error
        if ((code & WIN32_FACILITY) != WIN32_FACILITY) return CfApiError.NOT_CLOUD_ERROR;

        var slotWinResult = code & WIN32_ERROR_CODE_MASK;

        // Any code that is not a defined CfApiError member maps to NOT_CLOUD_ERROR rather than to
        // an unnamed enum value.
        return Enum.IsDefined(typeof(CfApiError), slotWinResult) ? (CfApiError)slotWinResult : CfApiError.NOT_CLOUD_ERROR;
    }

    /// <summary>
    /// Compares error code from exception against win32 error.
    /// </summary>
    /// <param name="exception">Native exception to check.</param>
    /// <param name="error">Win32 error to compare against for equality.</param>
    /// <returns>True if error codes are equal, false otherwise.</returns>
    public static bool IsWin32Error(this COMException exception, WIN32_ERROR error)
    {
        return IsWin32Error((uint)exception.HResult, error);
    }

    /// <summary>
    /// Compares error code from exception against win32 error.
    /// </summary>
    /// <param name="exception">Native exception to check.</param>
    /// <param name="error">Win32 error to compare against for equality.</param>
    /// <returns>True if error codes are equal, false otherwise.</returns>
    public static bool IsWin32Error(this Win32Exception exception, WIN32_ERROR error)
    {
        return IsWin32Error((uint)exception.HResult, error);
    }

    /// <summary>
    /// Compares signed error code against win32 error.
    /// </summary>
    /// <param name="errorCode">Signed error code to check.</param>
    /// <param name="error">Win32 error to compare against for equality.</param>
    /// <returns>True if error codes are equal, false otherwise.</returns>
    public static bool IsWin32Error(this int errorCode, WIN32_ERROR error)
    {
        // Only the low 16 bits are compared and the facility is ignored, so a raw Win32 code and
        // its HRESULT form both match.
        return (errorCode & WIN32_ERROR_CODE_MASK) == (uint)error;
    }

    /// <summary>
    /// Compares unsigned error code against win32 error.
    /// </summary>
    /// <param name="errorCode">Unsigned error code to check.</param>
    /// <param name="error">Win32 error to compare against for equality.</param>
    /// <returns>True if error codes are equal, false otherwise.</returns>
    public static bool IsWin32Error(this uint errorCode, WIN32_ERROR error)
    {
        return (errorCode & WIN32_ERROR_CODE_MASK) == (uint)error;
    }
}
