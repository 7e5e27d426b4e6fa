/*
 * COM interface over a bind context for runtime interop: registered objects stay bound until
 * revoked or released, bind options move through a pointer to BIND_OPTS, and objects can be stored
 * and fetched under string keys. Methods sit in vtable order, so reordering them would call the
 * wrong native slots. None of them preserves signatures, so a failing HRESULT is thrown as an
 * exception rather than returned.
 */
namespace Windows.Win32.System.Com;

[global::System.Runtime.InteropServices.ComImport()]
[global::System.Runtime.InteropServices.Guid("0000000E-0000-0000-C000-000000000046")]
[global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
[global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public interface IBindCtx
{
    void RegisterObjectBound([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] object punk);

    void RevokeObjectBound([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] object punk);

    void ReleaseBoundObjects();

    unsafe void SetBindOptions(global::Windows.Win32.System.Com.BIND_OPTS* pbindopts);

    /// <summary>
    /// The pointed-to structure needs its cbStruct set first so the callee knows how much of it to
    /// fill.
    /// </summary>
    unsafe void GetBindOptions(global::Windows.Win32.System.Com.BIND_OPTS* pbindopts);

    void GetRunningObjectTable(out global::Windows.Win32.System.Com.IRunningObjectTable pprot);

    void RegisterObjectParam(global::Windows.Win32.Foundation.PWSTR pszKey, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] object punk);

    /// <summary>
    /// Receives a raw nint pointer instead of a marshalled object, so no runtime wrapper is created
    /// for it.
    /// </summary>
    void GetObjectParam(global::Windows.Win32.Foundation.PWSTR pszKey, out nint ppunk);

    void EnumObjectParam(out global::Windows.Win32.System.Com.IEnumString ppenum);

    void RevokeObjectParam(global::Windows.Win32.Foundation.PWSTR pszKey);
}
