/*
 * Describes a rename request: a union of a one-byte replace flag and a uint flags word, a root
 * directory handle, a length field, and the new name's chars stored in place after it. SizeOf
 * gives the buffer size needed for a name of a given char count.
 */
namespace Windows.Win32.Storage.FileSystem
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct FILE_RENAME_INFO
    {
        public _Anonymous_e__Union Anonymous;

        public Windows.Win32.Foundation.HANDLE RootDirectory;

        public uint FileNameLength;

        public VariableLengthInlineArray<char, ushort> FileName;

        public static unsafe int SizeOf(int count)
        {
            int size = sizeof(FILE_RENAME_INFO);
            if (count > 1)
            {
                // Each extra element is a two-byte char, so a 5-char name adds 4 * 2 = 8 bytes.
                // Counts 0 and 1 return the bare size, and a negative count throws.
                size += checked((count - 1) * sizeof(char));
            }
            else if (count < 0)
            {
                throw new global::System.ArgumentOutOfRangeException();
            }

            return size;
        }

        /// <summary>
        /// Both fields sit at offset 0, so writing Flags overwrites the byte that ReplaceIfExists
        /// reads, and setting ReplaceIfExists changes only the first byte of Flags.
        /// </summary>
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
        public struct _Anonymous_e__Union
        {
            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public Windows.Win32.Foundation.BOOLEAN ReplaceIfExists;

            [global::System.Runtime.InteropServices.FieldOffset(0)]
            public uint Flags;
        }
    }
}
