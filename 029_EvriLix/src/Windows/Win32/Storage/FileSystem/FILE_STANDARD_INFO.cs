/*
 * Size and link details of an open file: allocated bytes, logical end-of-file offset, hard link
 * count and two native boolean flags.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct FILE_STANDARD_INFO
{
    public long AllocationSize;
    public long EndOfFile;
    public uint NumberOfLinks;
    public global::Windows.Win32.Foundation.BOOLEAN DeletePending;
    public global::Windows.Win32.Foundation.BOOLEAN Directory;
}
