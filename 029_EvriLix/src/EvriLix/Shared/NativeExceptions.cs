/*
 * Classifies COM and Win32 exceptions by the error code carried in their HRESULT. The low 16 bits
 * count as a Win32 code once every WIN32_FACILITY bit is present. IsCfApiError and AsCfApiError
 * look that code up in CfApiError, while the IsWin32Error overloads compare it with a given
 * WIN32_ERROR.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using EvriLix.Shared.Enums;

namespace EvriLix.Shared;

public static class NativeExceptions
{
    public const uint WIN32_FACILITY = 0x80070000;
    public const uint WIN32_ERROR_CODE_MASK = 0x0000FFFF;

    public static bool IsCfApiError(this COMException exception)
    {
        var resultErrorCode = (uint)exception.HResult;
        // Every bit of 0x80070000 must be set; e.g. HRESULT 0x80070005 passes and its low word
        // 0x0005 is looked up, while 0x00000005 fails and yields false.
        var isValidHResult = (resultErrorCode & WIN32_FACILITY) == WIN32_FACILITY;
        if (!isValidHResult)
        {
            return false;
        }

        var win32ErrorCode = resultErrorCode & WIN32_ERROR_CODE_MASK;
        return Enum.IsDefined(typeof(CfApiError), win32ErrorCode);
    }

    public static CfApiError AsCfApiError(this COMException exception)
    {
        var resultErrorCode = (uint)exception.HResult;
        var isValidHResult = (resultErrorCode & WIN32_FACILITY) == WIN32_FACILITY;
        if (isValidHResult)
        {
            var win32ErrorCode = resultErrorCode & WIN32_ERROR_CODE_MASK;
            if (Enum.IsDefined(typeof(CfApiError), win32ErrorCode))
            {
                return (CfApiError)win32ErrorCode;
            }
        }

        // Fallback when the facility bits are missing or the low word is not a CfApiError member.
        return CfApiError.NOT_CLOUD_ERROR;
    }

    public static bool IsWin32Error(this COMException exception, WIN32_ERROR error)
    {
        return IsWin32Error((uint)exception.HResult, error);
    }

    public static bool IsWin32Error(this Win32Exception exception, WIN32_ERROR error)
    {
        return IsWin32Error((uint)exception.HResult, error);
    }

    public static bool IsWin32Error(this int errorCode, WIN32_ERROR error)
    {
        // Unlike the CfApi checks, only the low 16 bits are compared and no facility is tested;
        // the int is widened to long before masking, so a negative HRESULT such as 0x80070005
        // still gives 0x0005.
        return (errorCode & 0xFFFFL) == (uint)error;
    }

    public static bool IsWin32Error(this uint errorCode, WIN32_ERROR error)
    {
        return (errorCode & WIN32_ERROR_CODE_MASK) == (uint)error;
    }
}
