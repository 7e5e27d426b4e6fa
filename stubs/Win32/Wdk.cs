// Stand-in for the CsWin32-generated Windows.Wdk surface (Microsoft.Windows.CsWin32, not served) that FileLockInspector
// and SlimFilesystemEnumerable call: NtQueryInformationFile and NtQueryDirectoryFile (ntdll) with the information
// classes and the FILE_PROCESS_IDS_USING_FILE_INFORMATION struct, as plain DllImport declarations in the generator's shape.
using Windows.Win32.Foundation;
using Windows.Win32.System.IO;
using Windows.Wdk.Storage.FileSystem;

namespace Windows.Wdk
{
    public static partial class PInvoke
    {
        [global::System.Runtime.InteropServices.DllImport("ntdll.dll", ExactSpelling = true)]
        public static extern unsafe NTSTATUS NtQueryInformationFile(HANDLE FileHandle, IO_STATUS_BLOCK* IoStatusBlock, void* FileInformation, uint Length, FILE_INFORMATION_CLASS FileInformationClass);

        [global::System.Runtime.InteropServices.DllImport("ntdll.dll", ExactSpelling = true)]
        public static extern unsafe NTSTATUS NtQueryDirectoryFile(HANDLE FileHandle, HANDLE Event, PIO_APC_ROUTINE ApcRoutine, void* ApcContext, IO_STATUS_BLOCK* IoStatusBlock, void* FileInformation, uint Length, FILE_INFORMATION_CLASS FileInformationClass, BOOLEAN ReturnSingleEntry, UNICODE_STRING* FileName, BOOLEAN RestartScan);
    }
}

namespace Windows.Wdk.Storage.FileSystem
{
    public enum FILE_INFORMATION_CLASS
    {
        FileProcessIdsUsingFileInformation = 47,
        FileIdExtdDirectoryInformation = 60,
    }
}

namespace Windows.Wdk.System.SystemServices
{
    /// <summary>The ids of the processes that have the file open; NumberOfProcessIdsInList entries follow.</summary>
    public partial struct FILE_PROCESS_IDS_USING_FILE_INFORMATION
    {
        public uint NumberOfProcessIdsInList;
        public global::Windows.Win32.VariableLengthInlineArray<nuint> ProcessIdList;
    }
}
