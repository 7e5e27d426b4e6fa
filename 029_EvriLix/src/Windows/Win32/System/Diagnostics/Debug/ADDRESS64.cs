/*
 * Describes an address as a 64-bit Offset plus a Segment, with Mode naming which addressing scheme
 * the pair uses.
 */
namespace Windows.Win32.System.Diagnostics.Debug;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct ADDRESS64
{
    public ulong Offset;

    public ushort Segment;

    public ADDRESS_MODE Mode;
}
