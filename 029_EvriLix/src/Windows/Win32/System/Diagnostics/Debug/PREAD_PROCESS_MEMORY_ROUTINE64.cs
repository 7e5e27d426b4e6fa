/*
 * Callback type receiving a process handle, a 64-bit address, a buffer of nSize bytes and a uint
 * pointer for the count read. It returns a BOOL.
 */
namespace Windows.Win32.System.Diagnostics.Debug;

[global::System.Runtime.InteropServices.UnmanagedFunctionPointer(global::System.Runtime.InteropServices.CallingConvention.Winapi)]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe delegate Windows.Win32.Foundation.BOOL PREAD_PROCESS_MEMORY_ROUTINE64(Windows.Win32.Foundation.HANDLE hProcess, ulong qwBaseAddress, void* lpBuffer, uint nSize, uint* lpNumberOfBytesRead);
