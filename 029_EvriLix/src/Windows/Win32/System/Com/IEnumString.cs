/*
 * COM enumerator over strings, used like other enumerators: fetch batches with Next, then skip,
 * reset or clone the cursor.
 */
namespace Windows.Win32.System.Com;

[global::System.Runtime.InteropServices.ComImport()]
[global::System.Runtime.InteropServices.Guid("00000101-0000-0000-C000-000000000046")]
[global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
[global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe interface IEnumString
{
    /// <summary>
    /// rgelt points to caller storage for celt native string pointers, and pceltFetched, when
    /// given, receives how many were filled.
    /// </summary>
    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    unsafe global::Windows.Win32.Foundation.HRESULT Next(uint celt, global::Windows.Win32.Foundation.PWSTR* rgelt, [global::System.Runtime.InteropServices.Optional] uint* pceltFetched);

    [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    global::Windows.Win32.Foundation.HRESULT Skip(uint celt);

    void Reset();

    void Clone(out global::Windows.Win32.System.Com.IEnumString ppenum);
}
