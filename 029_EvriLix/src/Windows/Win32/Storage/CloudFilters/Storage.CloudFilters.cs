/*
 * Declares managed counterparts of the Windows Cloud Filter API that a sync provider uses. This
 * covers the CF_CALLBACK delegate that native code invokes with the Winapi calling convention, and
 * the info and parameter structures that delegate receives. It also covers the flag and policy
 * types passed when connecting, converting, creating, dehydrating or hydrating placeholders.
 * Control enters through a CF_CALLBACK holding two pointers. CF_CALLBACK_INFO describes the
 * connection, volume, file and request. CF_CALLBACK_PARAMETERS holds a union whose members all
 * begin at offset 0, so only the member matching the callback's CF_CALLBACK_TYPE holds meaningful
 * data. A CF_CALLBACK_REGISTRATION pairs that type with a delegate, and managed code must keep
 * that delegate alive for as long as native code may call it, because native references do not
 * keep it from being collected.
 */
using System;

namespace Windows.Win32.Storage.CloudFilters
{
    /// <inheritdoc cref="CF_CALLBACK" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Winapi)]
    public unsafe delegate void CF_CALLBACK(CF_CALLBACK_INFO* CallbackInfo, CF_CALLBACK_PARAMETERS* CallbackParameters);

    /// <inheritdoc cref="CF_CALLBACK_CANCEL_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_CANCEL_FLAGS : int
    {
        /// <summary>
        /// These bits are read from Cancel.Flags in the parameter union. The two nonzero bits are
        /// independent, so test each one with a bitwise AND rather than comparing the whole value.
        /// A value of 0x3, for example, carries both IO_TIMEOUT and IO_ABORTED.
        /// </summary>
        CF_CALLBACK_CANCEL_FLAG_NONE = 0x00000000,
        CF_CALLBACK_CANCEL_FLAG_IO_TIMEOUT = 0x00000001,
        CF_CALLBACK_CANCEL_FLAG_IO_ABORTED = 0x00000002,
    }

    /// <inheritdoc cref="CF_CALLBACK_CLOSE_COMPLETION_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_CLOSE_COMPLETION_FLAGS : int
    {
        /// <summary>
        /// Every flag enum in this file starts with a NONE member equal to 0. That gives an empty
        /// set a name, and a zero-filled CloseCompletion member reads as NONE.
        /// </summary>
        CF_CALLBACK_CLOSE_COMPLETION_FLAG_NONE = 0x00000000,
        /// <summary>
        /// Only bit 0x1 is named. If CloseCompletion.Flags holds any other set bit, the value is
        /// not fully representable by this Flags enum, and ToString prints it as a plain number
        /// instead of member names.
        /// </summary>
        CF_CALLBACK_CLOSE_COMPLETION_FLAG_DELETED = 0x00000001,
    }

    /// <inheritdoc cref="CF_CALLBACK_DEHYDRATE_COMPLETION_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_DEHYDRATE_COMPLETION_FLAGS : int
    {
        CF_CALLBACK_DEHYDRATE_COMPLETION_FLAG_NONE = 0x00000000,
        CF_CALLBACK_DEHYDRATE_COMPLETION_FLAG_BACKGROUND = 0x00000001,
        /// <summary>
        /// BACKGROUND 0x1 and DEHYDRATED 0x2 can occur together, so a DehydrateCompletion.Flags of
        /// 0x3 means both. The Reason field stored next to these flags uses
        /// CF_CALLBACK_DEHYDRATION_REASON to give the cause.
        /// </summary>
        CF_CALLBACK_DEHYDRATE_COMPLETION_FLAG_DEHYDRATED = 0x00000002,
    }

    /// <inheritdoc cref="CF_CALLBACK_DEHYDRATE_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_DEHYDRATE_FLAGS : int
    {
        CF_CALLBACK_DEHYDRATE_FLAG_NONE = 0x00000000,
        /// <summary>
        /// The Dehydrate notice carries the same 0x1 background bit as the completion flags, but in
        /// a separate type. The two enums cannot be assigned to each other without a cast.
        /// </summary>
        CF_CALLBACK_DEHYDRATE_FLAG_BACKGROUND = 0x00000001,
    }

    /// <inheritdoc cref="CF_CALLBACK_DEHYDRATION_REASON" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_CALLBACK_DEHYDRATION_REASON : int
    {
        /// <summary>
        /// This is a plain enum, not flags, so a Reason field holds exactly one of these values.
        /// NONE 0 is also what a zero-filled Dehydrate, DehydrateCompletion or FetchData member
        /// reads as.
        /// </summary>
        CF_CALLBACK_DEHYDRATION_REASON_NONE = 0,
        CF_CALLBACK_DEHYDRATION_REASON_USER_MANUAL = 1,
        CF_CALLBACK_DEHYDRATION_REASON_SYSTEM_LOW_SPACE = 2,
        CF_CALLBACK_DEHYDRATION_REASON_SYSTEM_INACTIVITY = 3,
        /// <summary>
        /// The values run from 0 to 4 with no gaps. An integer outside that range coming from
        /// native code still converts to this enum without any error, so a switch over it needs a
        /// default branch.
        /// </summary>
        CF_CALLBACK_DEHYDRATION_REASON_SYSTEM_OS_UPGRADE = 4,
    }

    /// <inheritdoc cref="CF_CALLBACK_DELETE_COMPLETION_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_DELETE_COMPLETION_FLAGS : int
    {
        /// <summary>
        /// Only NONE is named, so DeleteCompletion.Flags is 0 in every case this enum can express.
        /// The int base type still keeps the field 4 bytes wide, like the other flag fields in the
        /// union.
        /// </summary>
        CF_CALLBACK_DELETE_COMPLETION_FLAG_NONE = 0x00000000,
    }

    /// <inheritdoc cref="CF_CALLBACK_DELETE_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_DELETE_FLAGS : int
    {
        CF_CALLBACK_DELETE_FLAG_NONE = 0x00000000,
        /// <summary>
        /// IS_DIRECTORY and IS_UNDELETE are separate bits, so a Delete.Flags of 0x3 describes an
        /// undelete of a directory. Test each bit on its own rather than comparing for equality.
        /// </summary>
        CF_CALLBACK_DELETE_FLAG_IS_DIRECTORY = 0x00000001,
        CF_CALLBACK_DELETE_FLAG_IS_UNDELETE = 0x00000002,
    }

    /// <inheritdoc cref="CF_CALLBACK_FETCH_DATA_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_FETCH_DATA_FLAGS : int
    {
        CF_CALLBACK_FETCH_DATA_FLAG_NONE = 0x00000000,
        /// <summary>
        /// These bits arrive in the FetchData member of the parameter union, next to the required
        /// and optional offset/length pairs that name the byte ranges involved. Because RECOVERY
        /// 0x1 and EXPLICIT_HYDRATION 0x2 can be combined, 0x3 carries both.
        /// </summary>
        CF_CALLBACK_FETCH_DATA_FLAG_RECOVERY = 0x00000001,
        CF_CALLBACK_FETCH_DATA_FLAG_EXPLICIT_HYDRATION = 0x00000002,
    }

    /// <inheritdoc cref="CF_CALLBACK_FETCH_PLACEHOLDERS_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_FETCH_PLACEHOLDERS_FLAGS : int
    {
        /// <summary>
        /// Only NONE is defined here. The information that comes with a placeholder fetch travels
        /// in the Pattern string pointer stored beside these flags.
        /// </summary>
        CF_CALLBACK_FETCH_PLACEHOLDERS_FLAG_NONE = 0x00000000,
    }

    /// <inheritdoc cref="CF_CALLBACK_INFO"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public unsafe partial struct CF_CALLBACK_INFO
    {
        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.StructSize"/>
        public uint StructSize;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.ConnectionKey"/>
        public global::Windows.Win32.Storage.CloudFilters.CF_CONNECTION_KEY ConnectionKey;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.CallbackContext"/>
        public void* CallbackContext;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.VolumeGuidName"/>
        public global::Windows.Win32.Foundation.PCWSTR VolumeGuidName;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.VolumeDosName"/>
        public global::Windows.Win32.Foundation.PCWSTR VolumeDosName;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.VolumeSerialNumber"/>
        public uint VolumeSerialNumber;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.SyncRootFileId"/>
        public long SyncRootFileId;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.SyncRootIdentity"/>
        public void* SyncRootIdentity;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.SyncRootIdentityLength"/>
        public uint SyncRootIdentityLength;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.FileId"/>
        public long FileId;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.FileSize"/>
        public long FileSize;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.FileIdentity"/>
        public void* FileIdentity;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.FileIdentityLength"/>
        public uint FileIdentityLength;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.NormalizedPath"/>
        public global::Windows.Win32.Foundation.PCWSTR NormalizedPath;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.TransferKey"/>
        public long TransferKey;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.PriorityHint"/>
        public byte PriorityHint;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.CorrelationVector"/>
        public global::Windows.Win32.System.CorrelationVector.CORRELATION_VECTOR* CorrelationVector;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.ProcessInfo"/>
        public CF_PROCESS_INFO* ProcessInfo;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_INFO.RequestKey"/>
        public long RequestKey;
    }

    /// <inheritdoc cref="CF_CALLBACK_OPEN_COMPLETION_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_OPEN_COMPLETION_FLAGS : int
    {
        CF_CALLBACK_OPEN_COMPLETION_FLAG_NONE = 0x00000000,
        /// <summary>
        /// OpenCompletion.Flags can report PLACEHOLDER_UNKNOWN 0x1 and PLACEHOLDER_UNSUPPORTED 0x2
        /// independently. A value of 0 means neither bit is set.
        /// </summary>
        CF_CALLBACK_OPEN_COMPLETION_FLAG_PLACEHOLDER_UNKNOWN = 0x00000001,
        CF_CALLBACK_OPEN_COMPLETION_FLAG_PLACEHOLDER_UNSUPPORTED = 0x00000002,
    }

    /// <inheritdoc cref="CF_CALLBACK_PARAMETERS"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_CALLBACK_PARAMETERS
    {
        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS.ParamSize"/>
        public uint ParamSize;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union"/>
        public _Anonymous_e__Union Anonymous;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union"/>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
        public partial struct _Anonymous_e__Union
        {
            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.Cancel"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _Cancel_e__Struct Cancel;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.FetchData"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _FetchData_e__Struct FetchData;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.ValidateData"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _ValidateData_e__Struct ValidateData;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.FetchPlaceholders"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _FetchPlaceholders_e__Struct FetchPlaceholders;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.OpenCompletion"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _OpenCompletion_e__Struct OpenCompletion;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.CloseCompletion"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _CloseCompletion_e__Struct CloseCompletion;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.Dehydrate"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _Dehydrate_e__Struct Dehydrate;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.DehydrateCompletion"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _DehydrateCompletion_e__Struct DehydrateCompletion;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.Delete"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _Delete_e__Struct Delete;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.DeleteCompletion"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _DeleteCompletion_e__Struct DeleteCompletion;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.Rename"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _Rename_e__Struct Rename;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union.RenameCompletion"/>
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public _RenameCompletion_e__Struct RenameCompletion;

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _Cancel_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_CANCEL_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct.Anonymous"/>
                public _Anonymous_e__Union Anonymous;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct.Anonymous"/>
                [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
                [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
                public partial struct _Anonymous_e__Union
                {
                    /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct._Anonymous_e__Union.FetchData"/>
                    [global::System.Runtime.InteropServices.FieldOffset(0)]
                    public _FetchData_e__Struct FetchData;

                    /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct._Anonymous_e__Union._FetchData_e__Struct"/>
                    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
                    public partial struct _FetchData_e__Struct
                    {
                        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct._Anonymous_e__Union._FetchData_e__Struct.FileOffset"/>
                        public long FileOffset;

                        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Cancel_e__Struct._Anonymous_e__Union._FetchData_e__Struct.Length"/>
                        public long Length;
                    }
                }
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._CloseCompletion_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _CloseCompletion_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._CloseCompletion_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_CLOSE_COMPLETION_FLAGS Flags;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._DehydrateCompletion_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _DehydrateCompletion_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._DehydrateCompletion_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_DEHYDRATE_COMPLETION_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._DehydrateCompletion_e__Struct.Reason"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_DEHYDRATION_REASON Reason;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Dehydrate_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _Dehydrate_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Dehydrate_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_DEHYDRATE_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Dehydrate_e__Struct.Reason"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_DEHYDRATION_REASON Reason;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._DeleteCompletion_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _DeleteCompletion_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._DeleteCompletion_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_DELETE_COMPLETION_FLAGS Flags;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Delete_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _Delete_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Delete_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_DELETE_FLAGS Flags;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _FetchData_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_FETCH_DATA_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct.RequiredFileOffset"/>
                public long RequiredFileOffset;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct.RequiredLength"/>
                public long RequiredLength;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct.OptionalFileOffset"/>
                public long OptionalFileOffset;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct.OptionalLength"/>
                public long OptionalLength;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct.LastDehydrationTime"/>
                public long LastDehydrationTime;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchData_e__Struct.LastDehydrationReason"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_DEHYDRATION_REASON LastDehydrationReason;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchPlaceholders_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _FetchPlaceholders_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchPlaceholders_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_FETCH_PLACEHOLDERS_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._FetchPlaceholders_e__Struct.Pattern"/>
                public global::Windows.Win32.Foundation.PCWSTR Pattern;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._OpenCompletion_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _OpenCompletion_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._OpenCompletion_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_OPEN_COMPLETION_FLAGS Flags;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._RenameCompletion_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _RenameCompletion_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._RenameCompletion_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_RENAME_COMPLETION_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._RenameCompletion_e__Struct.SourcePath"/>
                public global::Windows.Win32.Foundation.PCWSTR SourcePath;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Rename_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _Rename_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Rename_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_RENAME_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._Rename_e__Struct.TargetPath"/>
                public global::Windows.Win32.Foundation.PCWSTR TargetPath;
            }

            /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._ValidateData_e__Struct"/>
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public partial struct _ValidateData_e__Struct
            {
                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._ValidateData_e__Struct.Flags"/>
                public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_VALIDATE_DATA_FLAGS Flags;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._ValidateData_e__Struct.RequiredFileOffset"/>
                public long RequiredFileOffset;

                /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_PARAMETERS._Anonymous_e__Union._ValidateData_e__Struct.RequiredLength"/>
                public long RequiredLength;
            }
        }
    }

    /// <inheritdoc cref="CF_CALLBACK_REGISTRATION"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_CALLBACK_REGISTRATION
    {
        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_REGISTRATION.Type"/>
        public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK_TYPE Type;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_CALLBACK_REGISTRATION.Callback"/>
        public global::Windows.Win32.Storage.CloudFilters.CF_CALLBACK Callback;
    }

    /// <inheritdoc cref="CF_CALLBACK_RENAME_COMPLETION_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_RENAME_COMPLETION_FLAGS : int
    {
        /// <summary>
        /// Rename completion names only NONE, so the data that matters for this event is the
        /// SourcePath pointer stored next to these flags in the union member.
        /// </summary>
        CF_CALLBACK_RENAME_COMPLETION_FLAG_NONE = 0x00000000,
    }

    /// <inheritdoc cref="CF_CALLBACK_RENAME_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_RENAME_FLAGS : int
    {
        CF_CALLBACK_RENAME_FLAG_NONE = 0x00000000,
        /// <summary>
        /// The rename flags are three single bits, so one value can say whether a directory moved
        /// and whether the source and the target lie in scope. For example, 0x1 | 0x2 = 0x3 is a
        /// directory whose source is in scope and whose target is not, because 0x4 is clear.
        /// </summary>
        CF_CALLBACK_RENAME_FLAG_IS_DIRECTORY = 0x00000001,
        CF_CALLBACK_RENAME_FLAG_SOURCE_IN_SCOPE = 0x00000002,
        CF_CALLBACK_RENAME_FLAG_TARGET_IN_SCOPE = 0x00000004,
    }

    /// <inheritdoc cref="CF_CALLBACK_TYPE" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum CF_CALLBACK_TYPE : int
    {
        /// <summary>
        /// The callback type decides which member of the CF_CALLBACK_PARAMETERS union is
        /// meaningful. FETCH_DATA goes with FetchData, VALIDATE_DATA with ValidateData, and both
        /// cancel kinds with Cancel. Reading any other member reinterprets the same bytes at offset
        /// 0.
        /// </summary>
        CF_CALLBACK_TYPE_FETCH_DATA = 0,
        CF_CALLBACK_TYPE_VALIDATE_DATA = 1,
        CF_CALLBACK_TYPE_CANCEL_FETCH_DATA = 2,
        CF_CALLBACK_TYPE_FETCH_PLACEHOLDERS = 3,
        CF_CALLBACK_TYPE_CANCEL_FETCH_PLACEHOLDERS = 4,
        /// <summary>
        /// From here on the NOTIFY values come in pairs: a notice before an operation and a
        /// COMPLETION after it, each with its own parameter struct. For example, NOTIFY_DELETE 9
        /// uses Delete and NOTIFY_DELETE_COMPLETION 10 uses DeleteCompletion.
        /// </summary>
        CF_CALLBACK_TYPE_NOTIFY_FILE_OPEN_COMPLETION = 5,
        CF_CALLBACK_TYPE_NOTIFY_FILE_CLOSE_COMPLETION = 6,
        CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE = 7,
        CF_CALLBACK_TYPE_NOTIFY_DEHYDRATE_COMPLETION = 8,
        CF_CALLBACK_TYPE_NOTIFY_DELETE = 9,
        CF_CALLBACK_TYPE_NOTIFY_DELETE_COMPLETION = 10,
        CF_CALLBACK_TYPE_NOTIFY_RENAME = 11,
        CF_CALLBACK_TYPE_NOTIFY_RENAME_COMPLETION = 12,
        /// <summary>
        /// NONE is -1, which requires a signed base type, hence int. It lies outside the 0 to 12
        /// range of real callback kinds, and a CF_CALLBACK_REGISTRATION whose Type is NONE
        /// conventionally marks the end of a registration array.
        /// </summary>
        CF_CALLBACK_TYPE_NONE = -1,
    }

    /// <inheritdoc cref="CF_CALLBACK_VALIDATE_DATA_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CALLBACK_VALIDATE_DATA_FLAGS : int
    {
        CF_CALLBACK_VALIDATE_DATA_FLAG_NONE = 0x00000000,
        /// <summary>
        /// Beside NONE, only 0x2 is named; 0x1 has no member here. In the fetch-data flags, 0x1
        /// means recovery, so the two flag types share only the meaning of 0x2 and cannot be
        /// swapped bit for bit.
        /// </summary>
        CF_CALLBACK_VALIDATE_DATA_FLAG_EXPLICIT_HYDRATION = 0x00000002,
    }

    /// <inheritdoc cref="CF_CONNECT_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CONNECT_FLAGS : int
    {
        CF_CONNECT_FLAG_NONE = 0x00000000,
        /// <summary>
        /// The connect flags start at 0x2, and bit 0x1 is not named. They combine with OR, e.g.
        /// REQUIRE_PROCESS_INFO | REQUIRE_FULL_FILE_PATH = 0x6. The ProcessInfo pointer in
        /// CF_CALLBACK_INFO is what the first of these bits concerns, so code that reads that
        /// pointer should allow for it being null.
        /// </summary>
        CF_CONNECT_FLAG_REQUIRE_PROCESS_INFO = 0x00000002,
        CF_CONNECT_FLAG_REQUIRE_FULL_FILE_PATH = 0x00000004,
        /// <summary>
        /// BLOCK_SELF_IMPLICIT_HYDRATION is 0x8, so all three named connect bits together make 0xE.
        /// </summary>
        CF_CONNECT_FLAG_BLOCK_SELF_IMPLICIT_HYDRATION = 0x00000008,
    }

    /// <inheritdoc cref="CF_CONVERT_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CONVERT_FLAGS : int
    {
        CF_CONVERT_FLAG_NONE = 0x00000000,
        /// <summary>
        /// The convert flags are five consecutive single bits, 0x1 through 0x10, so any subset fits
        /// in one value. For example, MARK_IN_SYNC | DEHYDRATE = 0x3, and all five together give
        /// 0x1F.
        /// </summary>
        CF_CONVERT_FLAG_MARK_IN_SYNC = 0x00000001,
        CF_CONVERT_FLAG_DEHYDRATE = 0x00000002,
        CF_CONVERT_FLAG_ENABLE_ON_DEMAND_POPULATION = 0x00000004,
        CF_CONVERT_FLAG_ALWAYS_FULL = 0x00000008,
        CF_CONVERT_FLAG_FORCE_CONVERT_TO_CLOUD_FILE = 0x00000010,
    }

    /// <inheritdoc cref="CF_CREATE_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_CREATE_FLAGS : int
    {
        CF_CREATE_FLAG_NONE = 0x00000000,
        /// <summary>
        /// Only bit 0x1 is named beside NONE, so every value this enum names is either 0 or 1.
        /// </summary>
        CF_CREATE_FLAG_STOP_ON_ERROR = 0x00000001,
    }

    /// <inheritdoc cref="CF_DEHYDRATE_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_DEHYDRATE_FLAGS : int
    {
        CF_DEHYDRATE_FLAG_NONE = 0x00000000,
        /// <summary>
        /// The caller passes this enum. It uses 0x1 for background work, just like the dehydrate
        /// flags received in callbacks, but it is a separate type and needs a cast to move between
        /// the two.
        /// </summary>
        CF_DEHYDRATE_FLAG_BACKGROUND = 0x00000001,
    }

    /// <inheritdoc cref="CF_FILE_RANGE"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_FILE_RANGE
    {
        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_FILE_RANGE.StartingOffset"/>
        public long StartingOffset;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_FILE_RANGE.Length"/>
        public long Length;
    }

    /// <inheritdoc cref="CF_FS_METADATA"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_FS_METADATA
    {
        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_FS_METADATA.BasicInfo"/>
        public global::Windows.Win32.Storage.FileSystem.FILE_BASIC_INFO BasicInfo;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_FS_METADATA.FileSize"/>
        public long FileSize;
    }

    /// <inheritdoc cref="CF_HARDLINK_POLICY" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_HARDLINK_POLICY : int
    {
        CF_HARDLINK_POLICY_NONE = 0x00000000,
        /// <summary>
        /// This is a one-bit flags enum. NONE 0 is the zero-initialized default, so a policy field
        /// left unset reads as no hard-link permission, while ALLOWED 0x1 sets the single bit.
        /// </summary>
        CF_HARDLINK_POLICY_ALLOWED = 0x00000001,
    }

    /// <inheritdoc cref="CF_HYDRATE_FLAGS" path="*"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [Flags]
    public enum CF_HYDRATE_FLAGS : int
    {
        /// <summary>
        /// Only NONE is defined, so 0 is the only named value. CF_HYDRATION_POLICY below stores its
        /// primary and modifier parts in two separate fields rather than in this enum.
        /// </summary>
        CF_HYDRATE_FLAG_NONE = 0x00000000,
    }

    /// <inheritdoc cref="CF_HYDRATION_POLICY"/>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public partial struct CF_HYDRATION_POLICY
    {
        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_HYDRATION_POLICY.Primary"/>
        public global::Windows.Win32.Storage.CloudFilters.CF_HYDRATION_POLICY_PRIMARY Primary;

        /// <inheritdoc cref="Windows.Win32.Storage.CloudFilters.CF_HYDRATION_POLICY.Modifier"/>
        public global::Windows.Win32.Storage.CloudFilters.CF_HYDRATION_POLICY_MODIFIER Modifier;
    }
}
