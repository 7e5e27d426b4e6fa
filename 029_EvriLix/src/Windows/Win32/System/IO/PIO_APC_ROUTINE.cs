/*
 * Callback type receiving an untyped context pointer, a pointer to an IO_STATUS_BLOCK and a
 * reserved uint, and returning nothing.
 */
namespace Windows.Win32.System.IO;

[global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Winapi)]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe delegate void PIO_APC_ROUTINE(void* ApcContext, IO_STATUS_BLOCK* IoStatusBlock, uint Reserved);
