using System;
using System.Runtime.InteropServices;
using EvriLix.SystemBase.WinApi.Data;
using EvriLix.SystemBase.WinApi.Interfaces;

namespace EvriLix.SystemBase.WinApi
{
    /// <summary>
    /// The shell32 calls for file icons and thumbnails.
    /// </summary>
    public static class Shell32
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        public static extern HResult SHCreateItemFromParsingName(
            [MarshalAs(UnmanagedType.LPWStr)] string pszPath,
            IntPtr pbc,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out IShellItem ppv);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Shfileinfo psfi, uint cbFileInfo, uint uFlags);
    }
}
