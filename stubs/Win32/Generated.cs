// Stand-in for the part of the CsWin32-generated Windows.Win32 surface (Microsoft.Windows.CsWin32, not served) that
// 029's generated files name but do not hold: plain enums and structs in the generator's shape.
namespace Windows.Win32.Storage.CloudFilters
{
    public enum CF_OPERATION_TYPE : int
    {
        CF_OPERATION_TYPE_TRANSFER_DATA = 0,
        CF_OPERATION_TYPE_RETRIEVE_DATA = 1,
        CF_OPERATION_TYPE_ACK_DATA = 2,
        CF_OPERATION_TYPE_RESTART_HYDRATION = 3,
        CF_OPERATION_TYPE_TRANSFER_PLACEHOLDERS = 4,
        CF_OPERATION_TYPE_ACK_DEHYDRATE = 5,
        CF_OPERATION_TYPE_ACK_DELETE = 6,
        CF_OPERATION_TYPE_ACK_RENAME = 7,
    }

    public partial struct CF_SYNC_STATUS
    {
        public uint StructSize;
        public uint Code;
        public uint DescriptionOffset;
        public uint DescriptionLength;
        public uint DeviceIdOffset;
        public uint DeviceIdLength;
    }
}

namespace Windows.Win32.Security.Credentials
{
    [global::System.Flags]
    public enum CRED_FLAGS : uint
    {
        CRED_FLAGS_PASSWORD_FOR_CERT = 0x00000001,
        CRED_FLAGS_PROMPT_NOW = 0x00000002,
        CRED_FLAGS_USERNAME_TARGET = 0x00000004,
        CRED_FLAGS_OWF_CRED_BLOB = 0x00000008,
        CRED_FLAGS_REQUIRE_CONFIRMATION = 0x00000010,
        CRED_FLAGS_WILDCARD_MATCH = 0x00000020,
        CRED_FLAGS_VSM_PROTECTED = 0x00000040,
        CRED_FLAGS_NGC_CERT = 0x00000080,
        CRED_FLAGS_VALID_FLAGS = 0x0000F0FF,
        CRED_FLAGS_VALID_INPUT_FLAGS = 0x0000F09F,
    }
}

namespace Windows.Win32.Storage.FileSystem
{
    public enum VS_FIXEDFILEINFO_FILE_SUBTYPE : uint
    {
        VFT2_UNKNOWN = 0x00000000,
        VFT2_DRV_PRINTER = 0x00000001,
        VFT2_DRV_KEYBOARD = 0x00000002,
        VFT2_DRV_LANGUAGE = 0x00000003,
        VFT2_DRV_DISPLAY = 0x00000004,
        VFT2_DRV_MOUSE = 0x00000005,
        VFT2_DRV_NETWORK = 0x00000006,
        VFT2_DRV_SYSTEM = 0x00000007,
        VFT2_DRV_INSTALLABLE = 0x00000008,
        VFT2_DRV_SOUND = 0x00000009,
        VFT2_DRV_COMM = 0x0000000A,
        VFT2_DRV_VERSIONED_PRINTER = 0x0000000C,
        VFT2_FONT_RASTER = 0x00000001,
        VFT2_FONT_VECTOR = 0x00000002,
        VFT2_FONT_TRUETYPE = 0x00000003,
    }
}

namespace Windows.Win32.System.Diagnostics.Debug
{
    public partial struct KDHELP64
    {
        public ulong Thread;
        public uint ThCallbackStack;
        public uint ThCallbackBStore;
        public uint NextCallback;
        public uint FramePointer;
        public ulong KiCallUserMode;
        public ulong KeUserCallbackDispatcher;
        public ulong SystemRangeStart;
        public ulong KiUserExceptionDispatcher;
        public ulong StackBase;
        public ulong StackLimit;
        public uint BuildVersion;
        public uint RetpolineStubFunctionTableSize;
        public ulong RetpolineStubFunctionTable;
        public uint RetpolineStubOffset;
        public uint RetpolineStubSize;
        public __ulong_2 Reserved0;
    }
}
