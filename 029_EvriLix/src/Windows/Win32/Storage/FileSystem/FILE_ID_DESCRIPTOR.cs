/*
 * Describes a file identifier for native calls: Type says which member of the overlapping union is
 * meaningful, and dwSize carries the structure size in bytes.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct FILE_ID_DESCRIPTOR
{
    public uint dwSize;
    public FILE_ID_TYPE Type;
    public _Anonymous_e__Union Anonymous;

    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct _Anonymous_e__Union
    {
        /// <summary>
        /// All three members start at offset zero, so writing one overwrites the others; read only
        /// the one that Type names.
        /// </summary>
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public long FileId;
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public global::System.Guid ObjectId;
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public FILE_ID_128 ExtendedFileId;
    }
}
