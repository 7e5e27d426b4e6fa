// Stand-in for the CsWin32-generated Windows.Win32.System.Ioctl surface (Microsoft.Windows.CsWin32, not served) that
// the change-journal and USN code calls: DeviceIoControl (KERNEL32), the FSCTL codes, USN_JOURNAL_DATA_V0 and the
// USN_RECORD_V2/V3/V4 records, as plain DllImport declarations and structs in the generator's shape.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Windows.Win32.Foundation;
using Windows.Win32.Storage.FileSystem;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        public const uint FSCTL_READ_FILE_USN_DATA = 0x000900EB;
        public const uint FSCTL_QUERY_USN_JOURNAL = 0x000900F4;

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL DeviceIoControl(HANDLE hDevice, uint dwIoControlCode, void* lpInBuffer, uint nInBufferSize, void* lpOutBuffer, uint nOutBufferSize, uint* lpBytesReturned, NativeOverlapped* lpOverlapped);

        /// <summary>Sends the control code with the input and output buffers; the count of bytes written is not returned.</summary>
        public static unsafe BOOL DeviceIoControl(SafeHandle hDevice, uint dwIoControlCode, ReadOnlySpan<byte> lpInBuffer, Span<byte> lpOutBuffer, NativeOverlapped* lpOverlapped)
        {
            bool added = false;
            try
            {
                hDevice.DangerousAddRef(ref added);
                uint bytesReturned;
                fixed (byte* input = lpInBuffer)
                fixed (byte* output = lpOutBuffer)
                {
                    return DeviceIoControl(new HANDLE(hDevice.DangerousGetHandle()), dwIoControlCode, input, (uint)lpInBuffer.Length, output, (uint)lpOutBuffer.Length, lpOverlapped == null ? &bytesReturned : null, lpOverlapped);
                }
            }
            finally
            {
                if (added) hDevice.DangerousRelease();
            }
        }
    }
}

namespace Windows.Win32.System.Ioctl
{
    public partial struct USN_JOURNAL_DATA_V0
    {
        public ulong UsnJournalID;
        public long FirstUsn;
        public long NextUsn;
        public long LowestValidUsn;
        public long MaxUsn;
        public ulong MaximumSize;
        public ulong AllocationDelta;
    }

    public partial struct USN_RECORD_COMMON_HEADER
    {
        public uint RecordLength;
        public ushort MajorVersion;
        public ushort MinorVersion;
    }

    public partial struct USN_RECORD_V2
    {
        public uint RecordLength;
        public ushort MajorVersion;
        public ushort MinorVersion;
        public ulong FileReferenceNumber;
        public ulong ParentFileReferenceNumber;
        public long Usn;
        public long TimeStamp;
        public uint Reason;
        public uint SourceInfo;
        public uint SecurityId;
        public uint FileAttributes;
        public ushort FileNameLength;
        public ushort FileNameOffset;
        public VariableLengthInlineArray<char> FileName;
    }

    public partial struct USN_RECORD_V3
    {
        public uint RecordLength;
        public ushort MajorVersion;
        public ushort MinorVersion;
        public FILE_ID_128 FileReferenceNumber;
        public FILE_ID_128 ParentFileReferenceNumber;
        public long Usn;
        public long TimeStamp;
        public uint Reason;
        public uint SourceInfo;
        public uint SecurityId;
        public uint FileAttributes;
        public ushort FileNameLength;
        public ushort FileNameOffset;
        public VariableLengthInlineArray<char> FileName;
    }

    public partial struct USN_RECORD_EXTENT
    {
        public long Offset;
        public long Length;
    }

    public partial struct USN_RECORD_V4
    {
        public USN_RECORD_COMMON_HEADER Header;
        public FILE_ID_128 FileReferenceNumber;
        public FILE_ID_128 ParentFileReferenceNumber;
        public long Usn;
        public uint Reason;
        public uint SourceInfo;
        public uint RemainingExtents;
        public ushort NumberOfExtents;
        public ushort ExtentSize;
        public VariableLengthInlineArray<USN_RECORD_EXTENT> Extents;
    }
}
