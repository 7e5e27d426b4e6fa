/*
 * COM enumerator over monikers, driven by calling Next until it stops returning full batches; Skip
 * advances without fetching, Reset restarts and Clone copies the current position.
 */
namespace Windows.Win32.System.Com;

[global::System.Runtime.InteropServices.ComImport()]
[global::System.Runtime.InteropServices.Guid("00000102-0000-0000-C000-000000000046")]
[global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
[global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe interface IEnumMoniker
{
    /// <summary>
    /// PreserveSig keeps the HRESULT as a return value, so a short final batch is reported as a
    /// success code instead of throwing; rgelt is marshalled with its length taken from celt, and
    /// pceltFetched may be null.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe global::Windows.Win32.Foundation.HRESULT Next(uint celt, [global::System.Runtime.InteropServices.Out, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 0)] global::Windows.Win32.System.Com.IMoniker[] rgelt, [global::System.Runtime.InteropServices.Optional] uint* pceltFetched);

    /// <summary>
    /// Also returns its HRESULT directly, so skipping past the end does not throw.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    global::Windows.Win32.Foundation.HRESULT Skip(uint celt);

    void Reset();

    void Clone(out global::Windows.Win32.System.Com.IEnumMoniker ppenum);
}
