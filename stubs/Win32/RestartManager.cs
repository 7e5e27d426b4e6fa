// Stand-in for the CsWin32-generated Windows.Win32.System.RestartManager surface (Microsoft.Windows.CsWin32, not served)
// that FileLockInspector calls: RmStartSession, RmRegisterResources, RmGetList and RmEndSession (rstrtmgr.dll) with
// RM_PROCESS_INFO, as plain DllImport declarations with the generator's friendly overloads.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.System.RestartManager;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("rstrtmgr.dll", ExactSpelling = true)]
        private static extern unsafe WIN32_ERROR RmStartSession(uint* pSessionHandle, uint dwSessionFlags, char* strSessionKey);

        /// <summary>strSessionKey receives the key: at least CCH_RM_SESSION_KEY + 1 (33) chars.</summary>
        public static unsafe WIN32_ERROR RmStartSession(out uint pSessionHandle, Span<char> strSessionKey)
        {
            fixed (uint* session = &pSessionHandle)
            fixed (char* key = strSessionKey)
            {
                return RmStartSession(session, 0, key);
            }
        }

        [DllImport("rstrtmgr.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern WIN32_ERROR RmRegisterResources(uint dwSessionHandle, uint nFiles, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgsFileNames, uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgsServiceNames);

        public static WIN32_ERROR RmRegisterResources(uint dwSessionHandle, string[] rgsFileNames, RM_UNIQUE_PROCESS[] rgApplications, string[] rgsServiceNames)
        {
            return RmRegisterResources(dwSessionHandle, (uint)(rgsFileNames?.Length ?? 0), rgsFileNames, (uint)(rgApplications?.Length ?? 0), rgApplications, (uint)(rgsServiceNames?.Length ?? 0), rgsServiceNames);
        }

        [DllImport("rstrtmgr.dll", ExactSpelling = true)]
        private static extern unsafe WIN32_ERROR RmGetList(uint dwSessionHandle, uint* pnProcInfoNeeded, uint* pnProcInfo, RM_PROCESS_INFO* rgAffectedApps, uint* lpdwRebootReasons);

        /// <summary>pnProcInfo gives the room in rgAffectedApps and returns how many entries were written.</summary>
        public static unsafe WIN32_ERROR RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo, Span<RM_PROCESS_INFO> rgAffectedApps, out uint lpdwRebootReasons)
        {
            fixed (uint* needed = &pnProcInfoNeeded)
            fixed (uint* count = &pnProcInfo)
            fixed (RM_PROCESS_INFO* apps = rgAffectedApps)
            fixed (uint* reasons = &lpdwRebootReasons)
            {
                return RmGetList(dwSessionHandle, needed, count, apps, reasons);
            }
        }

        [DllImport("rstrtmgr.dll", ExactSpelling = true)]
        public static extern WIN32_ERROR RmEndSession(uint dwSessionHandle);
    }

    [InlineArray(64)]
    public partial struct __char_64
    {
        private char _0;
        public override string ToString()
        {
            ReadOnlySpan<char> span = this;
            int end = span.IndexOf('\0');
            return new string(end < 0 ? span : span.Slice(0, end));
        }
    }
}

namespace Windows.Win32.System.RestartManager
{
    public partial struct RM_UNIQUE_PROCESS
    {
        public uint dwProcessId;
        public global::System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
    }

    public enum RM_APP_TYPE
    {
        RmUnknownApp = 0,
        RmMainWindow = 1,
        RmOtherWindow = 2,
        RmService = 3,
        RmExplorer = 4,
        RmConsole = 5,
        RmCritical = 1000,
    }

    public partial struct RM_PROCESS_INFO
    {
        public RM_UNIQUE_PROCESS Process;
        public __char_256 strAppName;
        public __char_64 strServiceShortName;
        public RM_APP_TYPE ApplicationType;
        public uint AppStatus;
        public uint TSSessionId;
        public BOOL bRestartable;
    }
}
