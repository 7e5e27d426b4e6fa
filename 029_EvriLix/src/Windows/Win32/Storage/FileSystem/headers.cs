namespace Windows.Win32.Storage.FileSystem
{
    //
    // Summary:
    //     Specifies what action to take when opening a file.
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum FILE_CREATION_DISPOSITION : uint
    {
        CREATE_NEW = 1,
        CREATE_ALWAYS = 2,
        OPEN_EXISTING = 3,
        OPEN_ALWAYS = 4,
        TRUNCATE_EXISTING = 5,
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    //
    // Summary:
    //     Contains information that the GetFileInformationByHandle function retrieves.
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct BY_HANDLE_FILE_INFORMATION
    {
        public uint dwFileAttributes;
        public global::System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
        public global::System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
        public global::System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
        public uint dwVolumeSerialNumber;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint nNumberOfLinks;
        public uint nFileIndexHigh;
        public uint nFileIndexLow;
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    //
    // Summary:
    //     Contains the FileAttributes and ReparseTag for a file or directory.
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct FILE_ATTRIBUTE_TAG_INFO
    {
        public uint FileAttributes;
        public uint ReparseTag;
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    //
    // Summary:
    //     Contains basic information about a file.
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct FILE_BASIC_INFO
    {
        public long CreationTime;
        public long LastAccessTime;
        public long LastWriteTime;
        public long ChangeTime;
        public uint FileAttributes;
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    //
    // Summary:
    //     Contains information indicating whether a file is to be deleted.
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct FILE_DISPOSITION_INFO
    {
        public Windows.Win32.Foundation.BOOLEAN DeleteFile;
    }
}
namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_HYDRATION_POLICY_MODIFIER : ushort
    {
        CF_HYDRATION_POLICY_MODIFIER_NONE = 0,
        CF_HYDRATION_POLICY_MODIFIER_VALIDATION_REQUIRED = 1,
        CF_HYDRATION_POLICY_MODIFIER_STREAMING_ALLOWED = 2,
        //
        // Summary:
        //     The file can be automatically dehydrated if the system needs to reclaim capacity.
        //     If this flag is not set, the file will not be automatically dehydrated. The provider
        //     can still make the file dehydratable by explicitly calling code:CfDehydratePlaceholder
        //     or some other relevant disk space reclamation APIs.
        CF_HYDRATION_POLICY_MODIFIER_AUTO_DEHYDRATION_ALLOWED = 4,
        CF_HYDRATION_POLICY_MODIFIER_ALLOW_FULL_RESTART_HYDRATION = 8,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_HYDRATION_POLICY_PRIMARY : ushort
    {
        //
        // Summary:
        //     Hydration of the file from the provider will generally occur in a partial manner.
        //     Only the requested ranges will be hydrated by the provider. This is the default
        //     value.
        CF_HYDRATION_POLICY_PARTIAL = 0,
        //
        // Summary:
        //     Hydration of the file can succeed before it is entirely complete. The ranges that
        //     remain to be transferred by the callback will be hydrated in the background. The
        //     callback will receive additional code:CF_CALLBACK_TYPE_FETCH_DATA requests for
        //     the remaining ranges, and will be given an opportunity to make progress on the
        //     remaining ranges.
        CF_HYDRATION_POLICY_PROGRESSIVE = 1,
        CF_HYDRATION_POLICY_FULL = 2,
        CF_HYDRATION_POLICY_ALWAYS_FULL = 3,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_INSYNC_POLICY : uint
    {
        CF_INSYNC_POLICY_NONE = 0,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the file creation times. When
        //     this bit is not set, NTFS will not report a placeholder as out-of-sync if there
        //     are changes in the file creation time and CfConvertToPlaceholder, CfCreatePlaceholders,
        //     or CfUpdatePlaceholder functions will not reset these properties.
        CF_INSYNC_POLICY_TRACK_FILE_CREATION_TIME = 0x00000001,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the readonly attribute. When
        //     this bit is not set, NTFS will not report a placeholder as out-of-sync if there
        //     are changes in the readonly attribute and CfConvertToPlaceholder, CfCreatePlaceholders,
        //     or CfUpdatePlaceholder functions will not reset the readonly attribute.
        CF_INSYNC_POLICY_TRACK_FILE_READONLY_ATTRIBUTE = 0x00000002,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the hidden attribute. When this
        //     bit is not set, NTFS will not report a placeholder as out-of-sync if there are
        //     changes in the hidden attribute and CfConvertToPlaceholder, CfCreatePlaceholders,
        //     or CfUpdatePlaceholder functions will not reset the hidden attribute.
        CF_INSYNC_POLICY_TRACK_FILE_HIDDEN_ATTRIBUTE = 0x00000004,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the system attribute. When this
        //     bit is not set, NTFS will not report a placeholder as out-of-sync if there are
        //     changes in the system attribute and CfConvertToPlaceholder or CfUpdatePlaceholder
        //     functions will not reset the system attribute.
        CF_INSYNC_POLICY_TRACK_FILE_SYSTEM_ATTRIBUTE = 0x00000008,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the directory creation times.
        //     When this bit is not set, NTFS will not report a directory as out-of-sync if there
        //     are changes in the directory creation time and CfConvertToPlaceholder, CfCreatePlaceholders,
        //     or CfUpdatePlaceholder functions will not reset these properties.
        CF_INSYNC_POLICY_TRACK_DIRECTORY_CREATION_TIME = 0x00000010,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the directory readonly attribute.
        //     When this bit is not set, NTFS will not report a directory as out-of-sync if there
        //     are changes in the readonly attribute and CfConvertToPlaceholder or CfUpdatePlaceholder
        //     functions will not reset the readonly attribute.
        CF_INSYNC_POLICY_TRACK_DIRECTORY_READONLY_ATTRIBUTE = 0x00000020,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the directory hidden attribute.
        //     When this bit is not set, NTFS will not report a directory as out-of-sync if there
        //     are changes in the hidden attribute and CfConvertToPlaceholder or CfUpdatePlaceholder
        //     functions will not reset the hidden attribute.
        CF_INSYNC_POLICY_TRACK_DIRECTORY_HIDDEN_ATTRIBUTE = 0x00000040,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the directory system attribute.
        //     When this bit is not set, NTFS will not report a directory as out-of-sync if there
        //     are changes in the system attribute and CfConvertToPlaceholder or CfUpdatePlaceholder
        //     functions will not reset the system attribute.
        CF_INSYNC_POLICY_TRACK_DIRECTORY_SYSTEM_ATTRIBUTE = 0x00000080,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the file last-write times. When
        //     this bit is not set, NTFS will not report a placeholder as out-of-sync if there
        //     are changes in the file last-write times and CfConvertToPlaceholder, CfCreatePlaceholders,
        //     or CfUpdatePlaceholder functions will not reset these properties.
        CF_INSYNC_POLICY_TRACK_FILE_LAST_WRITE_TIME = 0x00000100,
        //
        // Summary:
        //     Causes the file system (NTFS) to track changes to the directory last-write times.
        //     When this bit is not set, NTFS will not report a directory as out-of-sync if there
        //     are changes in the directory last-write time and CfConvertToPlaceholder, CfCreatePlaceholders,
        //     or CfUpdatePlaceholder functions will not reset the last-write time.
        CF_INSYNC_POLICY_TRACK_DIRECTORY_LAST_WRITE_TIME = 0x00000200,
        CF_INSYNC_POLICY_TRACK_FILE_ALL = 0x0055550F,
        CF_INSYNC_POLICY_TRACK_DIRECTORY_ALL = 0x00AAAAF0,
        //
        // Summary:
        //     Equivalent to specifying CF_INSYNC_POLICY_TRACK_FILE_ALL and CF_INSYNC_POLICY_TRACK_DIRECTORY_ALL.
        CF_INSYNC_POLICY_TRACK_ALL = 0x00FFFFFF,
        CF_INSYNC_POLICY_PRESERVE_INSYNC_FOR_SYNC_ENGINE = 0x80000000,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_IN_SYNC_STATE : int
    {
        //
        // Summary:
        //     The file's metadata (except the file name) is NOT up to date. It could mean that
        //     it isn't a placeholder yet, or that there have been metadata changes made, which
        //     would require application of the standard metadata that has been stored on the
        //     file by a call to CfCreatePlaceholders or CfUpdatePlaceholder.
        CF_IN_SYNC_STATE_NOT_IN_SYNC = 0,
        //
        // Summary:
        //     The file's metadata (except the file name) IS up to date.
        CF_IN_SYNC_STATE_IN_SYNC = 1,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPEN_FILE_FLAGS : int
    {
        CF_OPEN_FILE_FLAG_NONE = 0,
        //
        // Summary:
        //     Specifies that the file being opened should be opened with exclusive rights at
        //     the CFAPI layer. This means that any other code which attempts to open the file
        //     via this method will get an error.
        CF_OPEN_FILE_FLAG_EXCLUSIVE = 0x00000001,
        //
        // Summary:
        //     On Windows 10 19H1 and later, specifies that the file being opened with code:CfOpenFileWithOplock
        //     should grant write access while the opportunistic lock is taken.
        CF_OPEN_FILE_FLAG_WRITE_ACCESS = 0x00000002,
        //
        // Summary:
        //     On Windows 10 19H1 and later, specifies that the file being opened with code:CfOpenFileWithOplock
        //     should grant delete access while the opportunistic lock is taken.
        CF_OPEN_FILE_FLAG_DELETE_ACCESS = 0x00000004,
        //
        // Summary:
        //     On Windows 10 19H1 and later, specify that the code:CfOpenFileWithOplock' will
        //     be called in a context where the operation requires the foreground.
        CF_OPEN_FILE_FLAG_FOREGROUND = 0x00000008,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_ACK_DATA_FLAGS : int
    {
        CF_OPERATION_ACK_DATA_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_ACK_DEHYDRATE_FLAGS : int
    {
        CF_OPERATION_ACK_DEHYDRATE_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_ACK_DELETE_FLAGS : int
    {
        CF_OPERATION_ACK_DELETE_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_ACK_RENAME_FLAGS : int
    {
        CF_OPERATION_ACK_RENAME_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_OPERATION_INFO
    {
        public uint StructSize;
        public CF_OPERATION_TYPE Type;
        public CF_CONNECTION_KEY ConnectionKey;
        public long TransferKey;
        public unsafe Windows.Win32.System.CorrelationVector.CORRELATION_VECTOR* CorrelationVector;
        public unsafe CF_SYNC_STATUS* SyncStatus;
        public long RequestKey;
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_OPERATION_PARAMETERS
    {
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
        public partial struct _Anonymous_e__Union
        {
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _TransferData_e__Struct
            {
                public CF_OPERATION_TRANSFER_DATA_FLAGS Flags;
                public Windows.Win32.Foundation.NTSTATUS CompletionStatus;
                public unsafe void* Buffer;
                public long Offset;
                public long Length;
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _RetrieveData_e__Struct
            {
                public CF_OPERATION_RETRIEVE_DATA_FLAGS Flags;
                public unsafe void* Buffer;
                public long Offset;
                public long Length;
                public long ReturnedLength;
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _AckData_e__Struct
            {
                public CF_OPERATION_ACK_DATA_FLAGS Flags;
                public Windows.Win32.Foundation.NTSTATUS CompletionStatus;
                public long Offset;
                public long Length;
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _RestartHydration_e__Struct
            {
                public CF_OPERATION_RESTART_HYDRATION_FLAGS Flags;
                public unsafe CF_FS_METADATA* FsMetadata;
                public unsafe void* FileIdentity;
                public uint FileIdentityLength;
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _TransferPlaceholders_e__Struct
            {
                public CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS Flags;
                public Windows.Win32.Foundation.NTSTATUS CompletionStatus;
                public long PlaceholderTotalCount;
                public unsafe CF_PLACEHOLDER_CREATE_INFO* PlaceholderArray;
                public uint PlaceholderCount;
                public uint EntriesProcessed;
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _AckDehydrate_e__Struct
            {
                public CF_OPERATION_ACK_DEHYDRATE_FLAGS Flags;
                public Windows.Win32.Foundation.NTSTATUS CompletionStatus;
                public unsafe void* FileIdentity;
                public uint FileIdentityLength;
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _AckRename_e__Struct
            {
                public CF_OPERATION_ACK_RENAME_FLAGS Flags;
                public Windows.Win32.Foundation.NTSTATUS CompletionStatus;
            }

            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _AckDelete_e__Struct
            {
                public CF_OPERATION_ACK_DELETE_FLAGS Flags;
                public Windows.Win32.Foundation.NTSTATUS CompletionStatus;
            }

            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _TransferData_e__Struct TransferData;
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _RetrieveData_e__Struct RetrieveData;
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _AckData_e__Struct AckData;
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _RestartHydration_e__Struct RestartHydration;
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _TransferPlaceholders_e__Struct TransferPlaceholders;
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _AckDehydrate_e__Struct AckDehydrate;
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _AckRename_e__Struct AckRename;
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _AckDelete_e__Struct AckDelete;
        }

        public uint ParamSize;
        public _Anonymous_e__Union Anonymous;
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_RESTART_HYDRATION_FLAGS : int
    {
        CF_OPERATION_RESTART_HYDRATION_FLAG_NONE = 0,
        CF_OPERATION_RESTART_HYDRATION_FLAG_MARK_IN_SYNC = 0x00000001,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_RETRIEVE_DATA_FLAGS : int
    {
        CF_OPERATION_RETRIEVE_DATA_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_TRANSFER_DATA_FLAGS : int
    {
        CF_OPERATION_TRANSFER_DATA_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS : int
    {
        CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_NONE = 0,
        //
        // Summary:
        //     Informs the system that the operation should be aborted as soon as a placeholder
        //     cannot be created for any reason. This is useful behavior for things like server
        //     calculated moves where, if the move cannot be applied to any of the files, no files
        //     should be moved.
        CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_STOP_ON_ERROR = 0x00000001,
        //
        // Summary:
        //     Prevents the OS from requerying the user mode cloud provider for any file population
        //     requests for the affected files.
        CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAG_DISABLE_ON_DEMAND_POPULATION = 0x00000002,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_PIN_STATE : int
    {
        //
        // Summary:
        //     The pin state is unspecified.
        CF_PIN_STATE_UNSPECIFIED = 0,
        //
        // Summary:
        //     The content is pinned (always available locally).
        CF_PIN_STATE_PINNED = 1,
        //
        // Summary:
        //     The content is unpinned (no guarantee regarding local availability).
        CF_PIN_STATE_UNPINNED = 2,
        //
        // Summary:
        //     The content is excluded (never available locally).
        CF_PIN_STATE_EXCLUDED = 3,
        //
        // Summary:
        //     The content's pin state is inherited from parent.
        CF_PIN_STATE_INHERIT = 4,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_PLACEHOLDER_CREATE_FLAGS : int
    {
        //
        // Summary:
        //     Specifies that no flags are set and normal processing occurs.
        CF_PLACEHOLDER_CREATE_FLAG_NONE = 0,
        //
        // Summary:
        //     Indicates that the placeholder should prevent an on demand population from being
        //     enabled from the provider from being attempted.
        CF_PLACEHOLDER_CREATE_FLAG_DISABLE_ON_DEMAND_POPULATION = 0x00000001,
        CF_PLACEHOLDER_CREATE_FLAG_MARK_IN_SYNC = 0x00000002,
        //
        // Summary:
        //     Overwrite the target if already exists
        CF_PLACEHOLDER_CREATE_FLAG_SUPERSEDE = 0x00000004,
        CF_PLACEHOLDER_CREATE_FLAG_ALWAYS_FULL = 0x00000008,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_PLACEHOLDER_CREATE_INFO
    {
        public Windows.Win32.Foundation.PCWSTR RelativeFileName;
        public CF_FS_METADATA FsMetadata;
        public unsafe void* FileIdentity;
        public uint FileIdentityLength;
        public CF_PLACEHOLDER_CREATE_FLAGS Flags;
        public Windows.Win32.Foundation.HRESULT Result;
        // Set to the USN of the created placeholder
        public long CreateUsn;
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_PLACEHOLDER_INFO_CLASS : int
    {
        CF_PLACEHOLDER_INFO_BASIC = 0,
        CF_PLACEHOLDER_INFO_STANDARD = 1,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_PLACEHOLDER_MANAGEMENT_POLICY : int
    {
        CF_PLACEHOLDER_MANAGEMENT_POLICY_DEFAULT = 0,
        CF_PLACEHOLDER_MANAGEMENT_POLICY_CREATE_UNRESTRICTED = 0x00000001,
        CF_PLACEHOLDER_MANAGEMENT_POLICY_CONVERT_TO_UNRESTRICTED = 0x00000002,
        CF_PLACEHOLDER_MANAGEMENT_POLICY_UPDATE_UNRESTRICTED = 0x00000004,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_PLACEHOLDER_RANGE_INFO_CLASS : int
    {
        CF_PLACEHOLDER_RANGE_INFO_ONDISK = 1,
        CF_PLACEHOLDER_RANGE_INFO_VALIDATED = 2,
        CF_PLACEHOLDER_RANGE_INFO_MODIFIED = 3,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_PLACEHOLDER_STATE : uint
    {
        CF_PLACEHOLDER_STATE_NO_STATES = 0,
        CF_PLACEHOLDER_STATE_PLACEHOLDER = 0x00000001,
        CF_PLACEHOLDER_STATE_SYNC_ROOT = 0x00000002,
        CF_PLACEHOLDER_STATE_ESSENTIAL_PROP_PRESENT = 0x00000004,
        CF_PLACEHOLDER_STATE_IN_SYNC = 0x00000008,
        CF_PLACEHOLDER_STATE_PARTIAL = 0x00000010,
        CF_PLACEHOLDER_STATE_PARTIALLY_ON_DISK = 0x00000020,
        CF_PLACEHOLDER_STATE_INVALID = 0xFFFFFFFF,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_PLATFORM_INFO
    {
        public uint BuildNumber;
        public uint RevisionNumber;
        public uint IntegrationNumber;
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_POPULATION_POLICY
    {
        public CF_POPULATION_POLICY_PRIMARY Primary;
        public CF_POPULATION_POLICY_MODIFIER Modifier;
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_POPULATION_POLICY_MODIFIER : ushort
    {
        CF_POPULATION_POLICY_MODIFIER_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_POPULATION_POLICY_PRIMARY : ushort
    {
        //
        // Summary:
        //     The primary population policy is to lazily populate as a user navigates their
        //     file system exploration experience.
        CF_POPULATION_POLICY_PARTIAL = 0,
        //
        // Summary:
        //     The primary population policy is to fully populate the namespace immediately.
        CF_POPULATION_POLICY_FULL = 2,
        CF_POPULATION_POLICY_ALWAYS_FULL = 3,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_PROCESS_INFO
    {
        public uint StructSize;
        public uint ProcessId;
        // This is the path to either the executable image for the process (i.e. notepad.exe)
        // or it's the package relative path to the binary PE image for the package.
        public Windows.Win32.Foundation.PCWSTR ImagePath;
        // The intention behind providing this structure is to accommodate providing the kernel
        // with the name of the WinRT Package that originated the operation. For Win32 applications,
        // this value will be NULL as Win32 binaries do not have a first class concept of
        // package name.
        public Windows.Win32.Foundation.PCWSTR PackageName;
        // The intention behind providing this structure is to distinguish between different
        // types of processes where applicable. For example WinRT packages can contain multiple
        // applications and this will distinguish which one was the origin of the operation.
        // For Win32 processes, this value will be NULL.
        public Windows.Win32.Foundation.PCWSTR ApplicationId;
        // This is a raw pointer to the start of the process command line parameters that are
        // used when running the application.
        public Windows.Win32.Foundation.PCWSTR CommandLine;
        public uint SessionId;
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_REGISTER_FLAGS : int
    {
        CF_REGISTER_FLAG_NONE = 0,
        CF_REGISTER_FLAG_UPDATE = 0x00000001,
        // Prevent population callback for root directory's immediate children
        CF_REGISTER_FLAG_DISABLE_ON_DEMAND_POPULATION_ON_ROOT = 0x00000002,
        // Mark the IN_SYNC state for root directory's immediate children
        CF_REGISTER_FLAG_MARK_IN_SYNC_ON_ROOT = 0x00000004,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_REVERT_FLAGS : int
    {
        CF_REVERT_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_SET_IN_SYNC_FLAGS : int
    {
        CF_SET_IN_SYNC_FLAG_NONE = 0,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_SET_PIN_FLAGS : int
    {
        CF_SET_PIN_FLAG_NONE = 0,
        //
        // Summary:
        //     Specify that the operation should apply to all children recursively.
        CF_SET_PIN_FLAG_RECURSE = 0x00000001,
        //
        // Summary:
        //     Specify that the operation should apply to children recursively, but skip the
        //     object explicitly passed to the function.
        CF_SET_PIN_FLAG_RECURSE_ONLY = 0x00000002,
        //
        // Summary:
        //     When combined with CF_SET_PIN_FLAG_RECURSE or CF_SET_PIN_FLAG_RECURSE_ONLY, this
        //     flag indicates that the recursive operation should stop on the first error encountered,
        //     otherwise recursion would continue over all items.
        CF_SET_PIN_FLAG_RECURSE_STOP_ON_ERROR = 0x00000004,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.Flags]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_SYNC_PROVIDER_STATUS : uint
    {
        CF_PROVIDER_STATUS_DISCONNECTED = 0x00000000,
        CF_PROVIDER_STATUS_IDLE = 0x00000001,
        CF_PROVIDER_STATUS_POPULATE_NAMESPACE = 0x00000002,
        CF_PROVIDER_STATUS_POPULATE_METADATA = 0x00000004,
        CF_PROVIDER_STATUS_POPULATE_CONTENT = 0x00000008,
        CF_PROVIDER_STATUS_SYNC_INCREMENTAL = 0x00000010,
        CF_PROVIDER_STATUS_SYNC_FULL = 0x00000020,
        CF_PROVIDER_STATUS_CONNECTIVITY_LOST = 0x00000040,
        CF_PROVIDER_STATUS_CLEAR_FLAGS = 0x80000000,
        CF_PROVIDER_STATUS_TERMINATED = 0xC0000001,
        CF_PROVIDER_STATUS_ERROR = 0xC0000002,
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_SYNC_REGISTRATION
    {
        public uint StructSize;
        public Windows.Win32.Foundation.PCWSTR ProviderName;
        public Windows.Win32.Foundation.PCWSTR ProviderVersion;
        public unsafe void* SyncRootIdentity;
        public uint SyncRootIdentityLength;
        public unsafe void* FileIdentity;
        public uint FileIdentityLength;
        public global::System.Guid ProviderId;
    }
}

namespace Windows.Win32.Storage.CloudFilters
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_SYNC_ROOT_INFO_CLASS : int
    {
        CF_SYNC_ROOT_INFO_BASIC = 0,
        CF_SYNC_ROOT_INFO_STANDARD = 1,
        CF_SYNC_ROOT_INFO_PROVIDER = 2,
    }
}
