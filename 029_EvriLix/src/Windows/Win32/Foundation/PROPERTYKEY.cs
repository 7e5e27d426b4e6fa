/*
 * Pairs a Guid, fmtid, with a uint, pid, as one value.
 */
namespace Windows.Win32.Foundation;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct PROPERTYKEY
{
    public global::System.Guid fmtid;
    public uint pid;
}
