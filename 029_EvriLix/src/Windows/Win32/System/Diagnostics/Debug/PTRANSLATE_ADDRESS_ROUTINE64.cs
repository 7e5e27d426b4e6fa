/*
 * Callback type taking process and thread handles plus a pointer to an ADDRESS64 that the callee
 * can read through, and returning a 64-bit value.
 */
namespace Windows.Win32.System.Diagnostics.Debug;

[global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Winapi)]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe delegate ulong PTRANSLATE_ADDRESS_ROUTINE64(Windows.Win32.Foundation.HANDLE hProcess, Windows.Win32.Foundation.HANDLE hThread, ADDRESS64* lpaddr);
