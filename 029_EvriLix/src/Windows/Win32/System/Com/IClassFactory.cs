/*
 * COM interface for creating objects of one class and keeping its server loaded; methods follow
 * vtable order and failures are thrown as exceptions.
 */
namespace Windows.Win32.System.Com;

[global::System.Runtime.InteropServices.ComImport()]
[global::System.Runtime.InteropServices.Guid("00000001-0000-0000-C000-000000000046")]
[global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
[global::System.Runtime.Versioning.SupportedOSPlatform("windows5.0")]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe interface IClassFactory
{
    /// <summary>
    /// pUnkOuter may be left null when the object is not aggregated; the new object comes back as a
    /// raw nint for the interface named by riid.
    /// </summary>
    unsafe void CreateInstance([global::System.Runtime.InteropServices.Optional, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] object pUnkOuter, global::System.Guid* riid, out nint ppvObject);

    void LockServer(global::Windows.Win32.Foundation.BOOL fLock);
}
