// Stand-in for the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served): the PInvoke class
// with the Win32 functions that the code calls, as plain DllImport declarations with the generator's friendly overloads,
// and the enums and structs those functions take.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.Security.Credentials;
using Windows.Win32.Storage.CloudFilters;
using Windows.Win32.Storage.FileSystem;
using Windows.Win32.System.Shutdown;
using Windows.Win32.UI.Shell;

namespace Windows.Win32.Foundation
{
    public enum WIN32_ERROR : uint
    {
        ERROR_SUCCESS = 0U,
        NO_ERROR = 0U,
        ERROR_FILE_NOT_FOUND = 2U,
        ERROR_PATH_NOT_FOUND = 3U,
        ERROR_ACCESS_DENIED = 5U,
        ERROR_INVALID_HANDLE = 6U,
        ERROR_NOT_ENOUGH_MEMORY = 8U,
        ERROR_SHARING_VIOLATION = 32U,
        ERROR_LOCK_VIOLATION = 33U,
        ERROR_HANDLE_EOF = 38U,
        ERROR_HANDLE_DISK_FULL = 39U,
        ERROR_NOT_SUPPORTED = 50U,
        ERROR_FILE_EXISTS = 80U,
        ERROR_INVALID_PARAMETER = 87U,
        ERROR_DISK_FULL = 112U,
        ERROR_INSUFFICIENT_BUFFER = 122U,
        ERROR_INVALID_NAME = 123U,
        ERROR_DIR_NOT_EMPTY = 145U,
        ERROR_ALREADY_EXISTS = 183U,
        ERROR_MORE_DATA = 234U,
        ERROR_NO_MORE_ITEMS = 259U,
        ERROR_DIRECTORY = 267U,
        ERROR_CLOUD_FILE_SYNC_ROOT_METADATA_CORRUPT = 358U,
        ERROR_CLOUD_FILE_PROVIDER_NOT_RUNNING = 362U,
        ERROR_CLOUD_FILE_METADATA_CORRUPT = 363U,
        ERROR_CLOUD_FILE_METADATA_TOO_LARGE = 364U,
        ERROR_CLOUD_FILE_PROPERTY_BLOB_TOO_LARGE = 365U,
        ERROR_CLOUD_FILE_PROPERTY_BLOB_CHECKSUM_MISMATCH = 366U,
        ERROR_CLOUD_FILE_TOO_MANY_PROPERTY_BLOBS = 374U,
        ERROR_CLOUD_FILE_PROPERTY_VERSION_NOT_SUPPORTED = 375U,
        ERROR_NOT_A_CLOUD_FILE = 376U,
        ERROR_CLOUD_FILE_NOT_IN_SYNC = 377U,
        ERROR_CLOUD_FILE_ALREADY_CONNECTED = 378U,
        ERROR_CLOUD_FILE_NOT_SUPPORTED = 379U,
        ERROR_CLOUD_FILE_INVALID_REQUEST = 380U,
        ERROR_CLOUD_FILE_READ_ONLY_VOLUME = 381U,
        ERROR_CLOUD_FILE_CONNECTED_PROVIDER_ONLY = 382U,
        ERROR_CLOUD_FILE_VALIDATION_FAILED = 383U,
        ERROR_CLOUD_FILE_AUTHENTICATION_FAILED = 386U,
        ERROR_CLOUD_FILE_INSUFFICIENT_RESOURCES = 387U,
        ERROR_CLOUD_FILE_NETWORK_UNAVAILABLE = 388U,
        ERROR_CLOUD_FILE_UNSUCCESSFUL = 389U,
        ERROR_CLOUD_FILE_NOT_UNDER_SYNC_ROOT = 390U,
        ERROR_CLOUD_FILE_IN_USE = 391U,
        ERROR_CLOUD_FILE_PINNED = 392U,
        ERROR_CLOUD_FILE_REQUEST_ABORTED = 393U,
        ERROR_CLOUD_FILE_PROPERTY_CORRUPT = 394U,
        ERROR_CLOUD_FILE_ACCESS_DENIED = 395U,
        ERROR_CLOUD_FILE_INCOMPATIBLE_HARDLINKS = 396U,
        ERROR_CLOUD_FILE_PROPERTY_LOCK_CONFLICT = 397U,
        ERROR_CLOUD_FILE_REQUEST_CANCELED = 398U,
        ERROR_CLOUD_FILE_PROVIDER_TERMINATED = 404U,
        ERROR_NOT_A_CLOUD_SYNC_ROOT = 405U,
        ERROR_CLOUD_FILE_REQUEST_TIMEOUT = 426U,
        ERROR_CLOUD_FILE_DEHYDRATION_DISALLOWED = 427U,
        ERROR_OPERATION_ABORTED = 995U,
        ERROR_IO_PENDING = 997U,
        ERROR_NOT_FOUND = 1168U,
        ERROR_JOURNAL_DELETE_IN_PROGRESS = 1178U,
        ERROR_JOURNAL_NOT_ACTIVE = 1179U,
        ERROR_JOURNAL_ENTRY_DELETED = 1181U,
        ERROR_CANCELLED = 1223U,
    }
}

namespace Windows.Win32.UI.Shell
{
    public enum SHCNE_ID : uint
    {
        SHCNE_RENAMEITEM = 0x00000001,
        SHCNE_CREATE = 0x00000002,
        SHCNE_DELETE = 0x00000004,
        SHCNE_MKDIR = 0x00000008,
        SHCNE_RMDIR = 0x00000010,
        SHCNE_ATTRIBUTES = 0x00000800,
        SHCNE_UPDATEDIR = 0x00001000,
        SHCNE_UPDATEITEM = 0x00002000,
        SHCNE_RENAMEFOLDER = 0x00020000,
        SHCNE_ASSOCCHANGED = 0x08000000,
    }

    [Flags]
    public enum SHCNF_FLAGS : uint
    {
        SHCNF_IDLIST = 0x00000000,
        SHCNF_PATHA = 0x00000001,
        SHCNF_PATHW = 0x00000005,
        SHCNF_FLUSH = 0x00001000,
        SHCNF_FLUSHNOWAIT = 0x00003000,
        SHCNF_NOTIFYRECURSIVE = 0x00010000,
    }
}

namespace Windows.Win32.System.Shutdown
{
    [Flags]
    public enum SHUTDOWN_REASON : uint
    {
        SHTDN_REASON_NONE = 0x00000000,
        SHTDN_REASON_FLAG_PLANNED = 0x80000000,
    }
}

namespace Windows.Win32.Security
{
    [Flags]
    public enum TOKEN_ACCESS_MASK : uint
    {
        TOKEN_QUERY = 0x00000008,
        TOKEN_ADJUST_PRIVILEGES = 0x00000020,
    }

    public partial struct TOKEN_PRIVILEGES
    {
        public uint PrivilegeCount;
        public VariableLengthInlineArray<LUID_AND_ATTRIBUTES> Privileges;
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    public enum FILE_INFO_BY_HANDLE_CLASS
    {
        FileBasicInfo = 0,
        FileStandardInfo = 1,
        FileNameInfo = 2,
        FileRenameInfo = 3,
        FileDispositionInfo = 4,
        FileAllocationInfo = 5,
        FileEndOfFileInfo = 6,
        FileStreamInfo = 7,
        FileCompressionInfo = 8,
        FileAttributeTagInfo = 9,
        FileIdBothDirectoryInfo = 10,
        FileIdBothDirectoryRestartInfo = 11,
        FileIoPriorityHintInfo = 12,
        FileRemoteProtocolInfo = 13,
        FileFullDirectoryInfo = 14,
        FileFullDirectoryRestartInfo = 15,
        FileStorageInfo = 16,
        FileAlignmentInfo = 17,
        FileIdInfo = 18,
        FileIdExtdDirectoryInfo = 19,
        FileIdExtdDirectoryRestartInfo = 20,
        FileDispositionInfoEx = 21,
        FileRenameInfoEx = 22,
    }
}

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL CloseHandle(HANDLE hObject);

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern unsafe BOOL GetFileInformationByHandleEx(nint hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass, void* lpFileInformation, uint dwBufferSize);

        public static unsafe BOOL GetFileInformationByHandleEx(SafeHandle hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass, Span<byte> lpFileInformation)
        {
            bool added = false;
            try
            {
                hFile.DangerousAddRef(ref added);
                fixed (byte* buffer = lpFileInformation)
                    return GetFileInformationByHandleEx(hFile.DangerousGetHandle(), FileInformationClass, buffer, (uint)lpFileInformation.Length);
            }
            finally
            {
                if (added) hFile.DangerousRelease();
            }
        }

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL GetCursorPos(out global::System.Drawing.Point lpPoint);

        [DllImport("KERNEL32.dll", ExactSpelling = true, EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern BOOL WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("SHELL32.dll", ExactSpelling = true)]
        public static extern HRESULT SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);

        [DllImport("SHELL32.dll", ExactSpelling = true)]
        public static extern unsafe void SHChangeNotify(SHCNE_ID wEventId, SHCNF_FLAGS uFlags, [Optional] void* dwItem1, [Optional] void* dwItem2);

        [DllImport("ADVAPI32.dll", EntryPoint = "InitiateSystemShutdownExW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern BOOL InitiateSystemShutdownEx(string lpMachineName, string lpMessage, uint dwTimeout, BOOL bForceAppsClosed, BOOL bRebootAfterShutdown, SHUTDOWN_REASON dwReason);

        [DllImport("ADVAPI32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL OpenProcessToken(HANDLE ProcessHandle, TOKEN_ACCESS_MASK DesiredAccess, out HANDLE TokenHandle);

        [DllImport("ADVAPI32.dll", EntryPoint = "LookupPrivilegeValueW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern BOOL LookupPrivilegeValue(string lpSystemName, string lpName, out LUID lpLuid);

        [DllImport("ADVAPI32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL AdjustTokenPrivileges(HANDLE TokenHandle, BOOL DisableAllPrivileges, [Optional] TOKEN_PRIVILEGES* NewState, uint BufferLength, [Optional] TOKEN_PRIVILEGES* PreviousState, [Optional] uint* ReturnLength);

        [DllImport("ADVAPI32.dll", EntryPoint = "CredReadW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern unsafe BOOL CredRead(string TargetName, CRED_TYPE Type, uint Flags, out CREDENTIALW* Credential);

        /// <summary>Reads the credential of this target name and type; the buffer is freed with <see cref="CredFree"/>.</summary>
        public static unsafe BOOL CredRead(string TargetName, CRED_TYPE Type, out CREDENTIALW* Credential) => CredRead(TargetName, Type, 0, out Credential);

        [DllImport("ADVAPI32.dll", ExactSpelling = true)]
        public static extern unsafe void CredFree(void* Buffer);

        [DllImport("ADVAPI32.dll", EntryPoint = "CredWriteW", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL CredWrite(in CREDENTIALW Credential, uint Flags);

        [DllImport("ADVAPI32.dll", EntryPoint = "CredDeleteW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern BOOL CredDelete(string TargetName, CRED_TYPE Type, uint Flags);

        public static BOOL CredDelete(string TargetName, CRED_TYPE Type) => CredDelete(TargetName, Type, 0);

        [DllImport("cldapi.dll", ExactSpelling = true)]
        public static extern HRESULT CfExecute(in CF_OPERATION_INFO OpInfo, ref CF_OPERATION_PARAMETERS OpParams);
    }
}

namespace Windows.Win32.System.WinRT
{
    public readonly partial struct HSTRING : IEquatable<HSTRING>
    {
        public readonly nint Value;
        public HSTRING(nint value) => this.Value = value;
        public static implicit operator nint(HSTRING value) => value.Value;
        public static explicit operator HSTRING(nint value) => new HSTRING(value);
        public bool Equals(HSTRING other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is HSTRING other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
    }
}

namespace Windows.Win32.System.Power
{
    public readonly partial struct HPOWERNOTIFY : IEquatable<HPOWERNOTIFY>
    {
        public readonly nint Value;
        public HPOWERNOTIFY(nint value) => this.Value = value;
        public static implicit operator nint(HPOWERNOTIFY value) => value.Value;
        public static explicit operator HPOWERNOTIFY(nint value) => new HPOWERNOTIFY(value);
        public bool Equals(HPOWERNOTIFY other) => this.Value == other.Value;
        public override bool Equals(object obj) => obj is HPOWERNOTIFY other && this.Equals(other);
        public override int GetHashCode() => this.Value.GetHashCode();
    }
}

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("api-ms-win-core-winrt-string-l1-1-0.dll", ExactSpelling = true)]
        public static extern HRESULT WindowsDeleteString(global::Windows.Win32.System.WinRT.HSTRING @string);

        [DllImport("USER32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL UnregisterPowerSettingNotification(global::Windows.Win32.System.Power.HPOWERNOTIFY Handle);
    }
}
