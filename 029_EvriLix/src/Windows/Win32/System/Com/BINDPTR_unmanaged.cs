/*
 * Holds one of three pointers at the same offset, so the struct is pointer-sized and the reader
 * must know from context which one was stored.
 */
namespace Windows.Win32.System.Com;

[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct BINDPTR_unmanaged
{
    /// <summary>
    /// Reading a member other than the one written reinterprets the same address as a pointer to a
    /// different type.
    /// </summary>
    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public unsafe global::Windows.Win32.System.Com.FUNCDESC_unmanaged* lpfuncdesc;

    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public unsafe global::Windows.Win32.System.Com.VARDESC_unmanaged* lpvardesc;

    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public unsafe global::Windows.Win32.System.Com.ITypeComp_unmanaged* lptcomp;
}
