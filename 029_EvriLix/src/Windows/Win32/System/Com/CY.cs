/*
 * Currency value stored as one 64-bit integer, also readable as its low unsigned and high signed
 * 32-bit halves at the same address.
 */
namespace Windows.Win32.System.Com;

[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct CY
{
    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public _Anonymous_e__Struct Anonymous;
    [global::System.Runtime.InteropServices.FieldOffset(0)]
    public long int64;

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct _Anonymous_e__Struct
    {
        /// <summary>
        /// Lo is declared first so that on little-endian hardware it overlays the low 32 bits of
        /// int64.
        /// </summary>
        public uint Lo;
        public int Hi;
    }
}
