/*
 * A byte count paired with an unmanaged pointer to that many bytes.
 */
namespace Windows.Win32.System.Com;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct BLOB
{
    public uint cbSize;
    public unsafe byte* pBlobData;
}
