/*
 * Callback type that maps a process handle and a 64-bit address to a 64-bit result, using the
 * platform's default native calling convention.
 */
namespace Windows.Win32.System.Diagnostics.Debug;

[global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Winapi)]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public delegate ulong PGET_MODULE_BASE_ROUTINE64(Windows.Win32.Foundation.HANDLE hProcess, ulong Address);
