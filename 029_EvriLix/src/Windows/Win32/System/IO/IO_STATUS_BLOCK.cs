/*
 * Pairs a union of Status and Pointer with an Information field whose width follows the process
 * pointer size. Only one of the two union members is meaningful at a time.
 */
namespace Windows.Win32.System.IO;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct IO_STATUS_BLOCK
{
    public _Anonymous_e__Union Anonymous;

    public nuint Information;

    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct _Anonymous_e__Union
    {
        /// <summary>
        /// Status and Pointer overlap at offset 0, so writing either one overwrites the other.
        /// </summary>
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public Windows.Win32.Foundation.NTSTATUS Status;

        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public unsafe void* Pointer;
    }
}
