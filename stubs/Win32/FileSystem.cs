// Stand-in for the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served) that
// SlimFilesystemEnumerable and FileOperationWrapper call: OpenFileById, FindFirstFile, GetFileSizeEx,
// GetFileInformationByHandle, GetFinalPathNameByHandle, MoveFile, SetFileAttributes, SetFileInformationByHandle (KERNEL32),
// RtlNtStatusToDosError (ntdll), FILE_ID_EXTD_DIR_INFO and FILE_FLAGS_AND_ATTRIBUTES, as plain DllImport declarations
// with the generator's SafeHandle and Span overloads.
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.Storage.FileSystem;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern unsafe BOOL CancelIoEx(HANDLE hFile, [Optional] global::System.Threading.NativeOverlapped* lpOverlapped);

        public static unsafe BOOL CancelIoEx(SafeHandle hFile, [Optional] global::System.Threading.NativeOverlapped* lpOverlapped)
        {
            bool added = false;
            try
            {
                hFile.DangerousAddRef(ref added);
                return CancelIoEx((HANDLE)hFile.DangerousGetHandle(), lpOverlapped);
            }
            finally
            {
                if (added) hFile.DangerousRelease();
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe HANDLE OpenFileById(HANDLE hVolumeHint, FILE_ID_DESCRIPTOR* lpFileId, uint dwDesiredAccess, FILE_SHARE_MODE dwShareMode, SECURITY_ATTRIBUTES* lpSecurityAttributes, FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes);

        [DllImport("ntdll.dll", ExactSpelling = true)]
        public static extern uint RtlNtStatusToDosError(NTSTATUS Status);

        [DllImport("KERNEL32.dll", EntryPoint = "FindFirstFileW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern FindCloseSafeHandle FindFirstFile(string lpFileName, out WIN32_FIND_DATAW lpFindFileData);

        [DllImport("KERNEL32.dll", EntryPoint = "MoveFileW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern BOOL MoveFile(string lpExistingFileName, string lpNewFileName);

        [DllImport("KERNEL32.dll", EntryPoint = "SetFileAttributesW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern BOOL SetFileAttributes(string lpFileName, FILE_FLAGS_AND_ATTRIBUTES dwFileAttributes);

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL GetFileSizeEx(SafeHandle hFile, out long lpFileSize);

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL GetFileInformationByHandle(SafeHandle hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

        [DllImport("KERNEL32.dll", EntryPoint = "GetFinalPathNameByHandleW", ExactSpelling = true, SetLastError = true)]
        private static extern unsafe uint GetFinalPathNameByHandle(SafeHandle hFile, char* lpszFilePath, uint cchFilePath, GETFINALPATHNAMEBYHANDLE_FLAGS dwFlags);

        /// <summary>Returns the length of the path without its NUL, or, when the span is too small, the size it needs with the NUL; 0 on failure.</summary>
        public static unsafe uint GetFinalPathNameByHandle(SafeHandle hFile, Span<char> lpszFilePath, GETFINALPATHNAMEBYHANDLE_FLAGS dwFlags)
        {
            fixed (char* path = lpszFilePath)
                return GetFinalPathNameByHandle(hFile, path, (uint)lpszFilePath.Length, dwFlags);
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern unsafe BOOL SetFileInformationByHandle(SafeHandle hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass, void* lpFileInformation, uint dwBufferSize);

        public static unsafe BOOL SetFileInformationByHandle(SafeHandle hFile, FILE_INFO_BY_HANDLE_CLASS FileInformationClass, ReadOnlySpan<byte> lpFileInformation)
        {
            fixed (byte* information = lpFileInformation)
                return SetFileInformationByHandle(hFile, FileInformationClass, information, (uint)lpFileInformation.Length);
        }
    }

    /// <summary>A search handle of FindFirstFile, closed with FindClose.</summary>
    public sealed partial class FindCloseSafeHandle : global::Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid
    {
        public FindCloseSafeHandle() : base(true)
        {
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true)]
        private static extern BOOL FindClose(nint hFindFile);

        protected override bool ReleaseHandle() => FindClose(this.handle);
    }

    public partial struct __byte_16
    {
        [UnscopedRef]
        public readonly ReadOnlySpan<byte> AsReadOnlySpan() => MemoryMarshal.CreateReadOnlySpan(ref Unsafe.AsRef(in this._0), 16);
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    [Flags]
    public enum FILE_FLAGS_AND_ATTRIBUTES : uint
    {
        FILE_ATTRIBUTE_PINNED = 0x00080000,
        FILE_ATTRIBUTE_UNPINNED = 0x00100000,
        FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000,
        FILE_FLAG_BACKUP_SEMANTICS = 0x02000000,
        FILE_FLAG_OVERLAPPED = 0x40000000,
    }

    /// <summary>One entry of a FileIdExtdDirectoryInformation listing; entries follow each other at NextEntryOffset.</summary>
    public partial struct FILE_ID_EXTD_DIR_INFO
    {
        public uint NextEntryOffset;
        public uint FileIndex;
        public long CreationTime;
        public long LastAccessTime;
        public long LastWriteTime;
        public long ChangeTime;
        public long EndOfFile;
        public long AllocationSize;
        public uint FileAttributes;
        public uint FileNameLength;
        public uint EaSize;
        public uint ReparsePointTag;
        public FILE_ID_128 FileId;
        public VariableLengthInlineArray<char> FileName;
    }
}
