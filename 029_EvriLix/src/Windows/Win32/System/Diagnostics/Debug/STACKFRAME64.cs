/*
 * Groups five ADDRESS64 values for one frame with an untyped function-table pointer, Params, two
 * BOOL flags and KdHelp. Under sequential layout, field order must match the native layout
 * exactly.
 */
namespace Windows.Win32.System.Diagnostics.Debug;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct STACKFRAME64
{
    public ADDRESS64 AddrPC;

    public ADDRESS64 AddrReturn;

    public ADDRESS64 AddrFrame;

    public ADDRESS64 AddrStack;

    public ADDRESS64 AddrBStore;

    public unsafe void* FuncTableEntry;

    public __ulong_4 Params;

    public Windows.Win32.Foundation.BOOL Far;

    public Windows.Win32.Foundation.BOOL Virtual;

    public __ulong_3 Reserved;

    public KDHELP64 KdHelp;
}
