/*
 * Holds a 128-bit file identifier as a fixed 16-byte buffer.
 */
namespace Windows.Win32.Storage.FileSystem;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct FILE_ID_128
{
    public __byte_16 Identifier;
}
