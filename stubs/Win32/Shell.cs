// Stand-in for the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served) that FileSystemHelper
// calls: GetDriveType (KERNEL32) and SHGetKnownFolderPath (SHELL32), as plain DllImport declarations in the generator's shape.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Shell;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("KERNEL32.dll", EntryPoint = "GetDriveTypeW", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern uint GetDriveType(string lpRootPathName);

        [DllImport("SHELL32.dll", ExactSpelling = true)]
        private static extern HRESULT SHGetKnownFolderPath(in Guid rfid, KNOWN_FOLDER_FLAG dwFlags, nint hToken, out PWSTR ppszPath);

        /// <summary>The path is allocated with CoTaskMem; the caller frees it, also when the call fails.</summary>
        public static HRESULT SHGetKnownFolderPath(in Guid rfid, KNOWN_FOLDER_FLAG dwFlags, SafeHandle hToken, out PWSTR ppszPath)
        {
            bool added = false;
            try
            {
                hToken?.DangerousAddRef(ref added);
                return SHGetKnownFolderPath(in rfid, dwFlags, hToken?.DangerousGetHandle() ?? 0, out ppszPath);
            }
            finally
            {
                if (added) hToken.DangerousRelease();
            }
        }
    }
}

namespace Windows.Win32.UI.Shell
{
    [Flags]
    public enum KNOWN_FOLDER_FLAG
    {
        KF_FLAG_DEFAULT = 0x00000000,
        KF_FLAG_DONT_VERIFY = 0x00004000,
        KF_FLAG_CREATE = 0x00008000,
    }
}
