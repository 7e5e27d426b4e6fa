// Stand-in for the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served) that the crash-dump
// reader (MinidumpParser) calls: file mapping (KERNEL32), MiniDumpReadDumpStream and StackWalk64 (DbgHelp), and the
// minidump structs, as plain DllImport declarations and structs in the generator's shape.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Security;
using Windows.Win32.System.Diagnostics.Debug;
using Windows.Win32.System.Memory;

namespace Windows.Win32
{
    public static partial class PInvoke
    {
        [DllImport("KERNEL32.dll", EntryPoint = "CreateFileMappingW", ExactSpelling = true, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern unsafe nint CreateFileMapping(nint hFile, SECURITY_ATTRIBUTES* lpFileMappingAttributes, PAGE_PROTECTION_FLAGS flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName);

        /// <summary>Maps the file for reading; the returned handle closes the mapping object.</summary>
        public static unsafe Microsoft.Win32.SafeHandles.SafeFileHandle CreateFileMapping(SafeHandle hFile, SECURITY_ATTRIBUTES? lpFileMappingAttributes, PAGE_PROTECTION_FLAGS flProtect, uint dwMaximumSizeHigh, uint dwMaximumSizeLow, string lpName)
        {
            bool added = false;
            try
            {
                hFile.DangerousAddRef(ref added);
                SECURITY_ATTRIBUTES attributes = lpFileMappingAttributes.GetValueOrDefault();
                nint result = CreateFileMapping(hFile.DangerousGetHandle(), lpFileMappingAttributes.HasValue ? &attributes : null, flProtect, dwMaximumSizeHigh, dwMaximumSizeLow, lpName);
                return new Microsoft.Win32.SafeHandles.SafeFileHandle(result, ownsHandle: true);
            }
            finally
            {
                if (added) hFile.DangerousRelease();
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern MEMORY_MAPPED_VIEW_ADDRESS MapViewOfFile(nint hFileMappingObject, FILE_MAP dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, nuint dwNumberOfBytesToMap);

        public static MEMORY_MAPPED_VIEW_ADDRESS MapViewOfFile(SafeHandle hFileMappingObject, FILE_MAP dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, nuint dwNumberOfBytesToMap)
        {
            bool added = false;
            try
            {
                hFileMappingObject.DangerousAddRef(ref added);
                return MapViewOfFile(hFileMappingObject.DangerousGetHandle(), dwDesiredAccess, dwFileOffsetHigh, dwFileOffsetLow, dwNumberOfBytesToMap);
            }
            finally
            {
                if (added) hFileMappingObject.DangerousRelease();
            }
        }

        [DllImport("KERNEL32.dll", ExactSpelling = true, SetLastError = true)]
        public static extern BOOL UnmapViewOfFile(MEMORY_MAPPED_VIEW_ADDRESS lpBaseAddress);

        [DllImport("dbghelp.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL MiniDumpReadDumpStream(void* BaseOfDump, uint StreamNumber, MINIDUMP_DIRECTORY** Dir, void** StreamPointer, uint* StreamSize);

        [DllImport("dbghelp.dll", ExactSpelling = true, SetLastError = true)]
        public static extern unsafe BOOL StackWalk64(uint MachineType, HANDLE hProcess, HANDLE hThread, STACKFRAME64* StackFrame, void* ContextRecord, PREAD_PROCESS_MEMORY_ROUTINE64 ReadMemoryRoutine, PFUNCTION_TABLE_ACCESS_ROUTINE64 FunctionTableAccessRoutine, PGET_MODULE_BASE_ROUTINE64 GetModuleBaseRoutine, PTRANSLATE_ADDRESS_ROUTINE64 TranslateAddress);
    }
}

namespace Windows.Win32.System.Memory
{
    [Flags]
    public enum PAGE_PROTECTION_FLAGS : uint
    {
        PAGE_READONLY = 0x00000002,
        PAGE_READWRITE = 0x00000004,
    }

    [Flags]
    public enum FILE_MAP : uint
    {
        FILE_MAP_WRITE = 0x00000002,
        FILE_MAP_READ = 0x00000004,
    }

    public partial struct MEMORY_MAPPED_VIEW_ADDRESS
    {
        public unsafe void* Value;
    }
}

namespace Windows.Win32.System.Diagnostics.Debug
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public partial struct MINIDUMP_LOCATION_DESCRIPTOR
    {
        public uint DataSize;
        public uint Rva;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public partial struct MINIDUMP_DIRECTORY
    {
        public uint StreamType;
        public MINIDUMP_LOCATION_DESCRIPTOR Location;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public partial struct MINIDUMP_EXCEPTION
    {
        public uint ExceptionCode;
        public uint ExceptionFlags;
        public ulong ExceptionRecord;
        public ulong ExceptionAddress;
        public uint NumberParameters;
        public uint __unusedAlignment;
        public __ulong_15 ExceptionInformation;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public partial struct MINIDUMP_EXCEPTION_STREAM
    {
        public uint ThreadId;
        public uint __alignment;
        public MINIDUMP_EXCEPTION ExceptionRecord;
        public MINIDUMP_LOCATION_DESCRIPTOR ThreadContext;
    }
}
