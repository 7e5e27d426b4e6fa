// Stand-in for the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served) that
// SlimFilesystemEnumerable calls: OpenFileById (KERNEL32), RtlNtStatusToDosError (ntdll), FILE_ID_EXTD_DIR_INFO and
// FILE_FLAGS_AND_ATTRIBUTES, as plain DllImport declarations and structs in the generator's shape.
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
        public static extern unsafe HANDLE OpenFileById(HANDLE hVolumeHint, FILE_ID_DESCRIPTOR* lpFileId, uint dwDesiredAccess, FILE_SHARE_MODE dwShareMode, SECURITY_ATTRIBUTES* lpSecurityAttributes, FILE_FLAGS_AND_ATTRIBUTES dwFlagsAndAttributes);

        [DllImport("ntdll.dll", ExactSpelling = true)]
        public static extern uint RtlNtStatusToDosError(NTSTATUS Status);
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
