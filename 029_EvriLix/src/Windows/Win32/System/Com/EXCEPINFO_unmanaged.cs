/*
 * Error details from a failed dispatch call, holding a code, three native strings and a help
 * context number.
 */
namespace Windows.Win32.System.Com;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public unsafe struct EXCEPINFO_unmanaged
{
    public ushort wCode;
    public ushort wReserved;
    public global::Windows.Win32.Foundation.BSTR bstrSource;
    public global::Windows.Win32.Foundation.BSTR bstrDescription;
    public global::Windows.Win32.Foundation.BSTR bstrHelpFile;
    public uint dwHelpContext;
    public void* pvReserved;
    /// <summary>
    /// Unmanaged stdcall function pointer that takes this struct's address and returns an HRESULT,
    /// used to fill in the remaining fields later.
    /// </summary>
    public delegate* unmanaged[Stdcall]<global::Windows.Win32.System.Com.EXCEPINFO_unmanaged*, global::Windows.Win32.Foundation.HRESULT> pfnDeferredFillIn;
    public int scode;
}
