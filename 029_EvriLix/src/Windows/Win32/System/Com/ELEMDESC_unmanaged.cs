/*
 * Describes a type element: tdesc gives its type, and the union then holds either IDL flags or
 * parameter details in the same storage.
 */
namespace Windows.Win32.System.Com;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct ELEMDESC_unmanaged
{
    public global::Windows.Win32.System.Com.TYPEDESC tdesc;
    public _Anonymous_e__Union_unmanaged Anonymous;

    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct _Anonymous_e__Union_unmanaged
    {
        /// <summary>
        /// Both members start at offset zero, so the union is as large as the bigger one and only
        /// one is meaningful at a time.
        /// </summary>
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public global::Windows.Win32.System.Com.IDLDESC idldesc;
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public global::Windows.Win32.System.Ole.PARAMDESC_unmanaged paramdesc;
    }
}
