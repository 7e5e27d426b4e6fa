/*
 * Callback type taking a process handle and a 64-bit base address and returning an untyped
 * pointer, marshaled using the platform's default native calling convention.
 */
namespace Windows.Win32.System.Diagnostics.Debug;

[global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Winapi)]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe delegate void* PFUNCTION_TABLE_ACCESS_ROUTINE64(Windows.Win32.Foundation.HANDLE ahProcess, ulong AddrBase);
