/*
 * Declares the COM interfaces and enums that managed code uses to call the Windows Shell: file
 * initialization, extended shell item queries, thumbnail extraction, shell item arrays and a
 * storage provider copy hook. Each interface uses ComImport with InterfaceIsIUnknown, so the
 * runtime maps its methods to vtable slots in the order they are declared, and reordering or
 * removing a method breaks every call after it. None of the methods sets PreserveSig, so a failing
 * HRESULT is raised as an exception rather than returned.
 */
#pragma warning disable CS1591
// ReSharper disable All

namespace Windows.Win32.UI.Shell.PropertiesSystem
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.Guid("B7D14566-0509-4CCE-A71F-0A554233BD9B")]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
    public interface IInitializeWithFile
    {
        /// <summary>
        /// grfMode carries STGM access flags for the file named by pszFilePath, and the object is
        /// expected to be initialized once, before its other interfaces are used.
        /// </summary>
        void Initialize(global::Windows.Win32.Foundation.PCWSTR pszFilePath, uint grfMode);
    }
}

namespace Windows.Win32.UI.Shell
{
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.Guid("7E9FB0D3-919F-4307-AB2E-9B1860310C93")]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
    public interface IShellItem2 : IShellItem
    {
        /// <summary>
        /// These first five methods repeat IShellItem in its exact slot order, because .NET COM
        /// interop does not lay out inherited interface methods, so the IShellItem2 slots start
        /// only after them.
        /// </summary>
        unsafe void BindToHandler([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Windows.Win32.System.Com.IBindCtx pbc, global::System.Guid* bhid, global::System.Guid* riid, out nint ppv);
        void GetParent(out global::Windows.Win32.UI.Shell.IShellItem ppsi);
        /// <summary>
        /// The string written through ppszName is allocated by the callee, and the caller frees it
        /// with CoTaskMemFree.
        /// </summary>
        unsafe void GetDisplayName(global::Windows.Win32.UI.Shell.SIGDN sigdnName, global::Windows.Win32.Foundation.PWSTR* ppszName);
        unsafe void GetAttributes(global::Windows.Win32.System.SystemServices.SFGAO_FLAGS sfgaoMask, global::Windows.Win32.System.SystemServices.SFGAO_FLAGS* psfgaoAttribs);
        void Compare([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Windows.Win32.UI.Shell.IShellItem psi, uint hint, out int piOrder);
        /// <summary>
        /// ppv receives a raw interface pointer of the type named by riid, and the caller owns that
        /// reference and must release it.
        /// </summary>
        unsafe void GetPropertyStore(global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, global::System.Guid* riid, out nint ppv);
        unsafe void GetPropertyStoreWithCreateObject(global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.IUnknown)] object punkCreateObject, global::System.Guid* riid, out nint ppv);
        unsafe void GetPropertyStoreForKeys(global::Windows.Win32.Foundation.PROPERTYKEY* rgKeys, uint cKeys, global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, global::System.Guid* riid, out nint ppv);
        unsafe void GetPropertyDescriptionList(global::Windows.Win32.Foundation.PROPERTYKEY* keyType, global::System.Guid* riid, out nint ppv);
        void Update(global::Windows.Win32.System.Com.IBindCtx pbc);
        /// <summary>
        /// The returned PROPVARIANT may own memory, so the caller clears it once finished with the
        /// value.
        /// </summary>
        unsafe void GetProperty(global::Windows.Win32.Foundation.PROPERTYKEY* key, out global::Windows.Win32.System.Com.StructuredStorage.PROPVARIANT ppropvar);
        unsafe void GetCLSID(global::Windows.Win32.Foundation.PROPERTYKEY* key, global::System.Guid* pclsid);
        unsafe void GetFileTime(global::Windows.Win32.Foundation.PROPERTYKEY* key, global::System.Runtime.InteropServices.ComTypes.FILETIME* pft);
        unsafe void GetInt32(global::Windows.Win32.Foundation.PROPERTYKEY* key, out int pi);
        /// <summary>
        /// Like GetDisplayName, the string comes back in callee-allocated memory that the caller
        /// frees.
        /// </summary>
        unsafe void GetString(global::Windows.Win32.Foundation.PROPERTYKEY* key, global::Windows.Win32.Foundation.PWSTR* ppsz);
        unsafe void GetUInt32(global::Windows.Win32.Foundation.PROPERTYKEY* key, out uint pui);
        unsafe void GetUInt64(global::Windows.Win32.Foundation.PROPERTYKEY* key, out ulong pull);
        unsafe void GetBool(global::Windows.Win32.Foundation.PROPERTYKEY* key, global::Windows.Win32.Foundation.BOOL* pf);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.Guid("E357FCCD-A995-4576-B01F-234630154E96")]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
    public interface IThumbnailProvider
    {
        /// <summary>
        /// cx is the largest width or height wanted, and the callee writes a bitmap handle and its
        /// alpha kind through the two pointers.
        /// </summary>
        unsafe void GetThumbnail(uint cx, global::Windows.Win32.Graphics.Gdi.HBITMAP* phbmp, global::Windows.Win32.UI.Shell.WTS_ALPHATYPE* pdwAlpha);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.Guid("B63EA76D-1F85-456F-A19C-48159EFA858B")]
    [global::System.Runtime.Versioning.SupportedOSPlatform("windows6.0.6000")]
    public interface IShellItemArray
    {
        /// <summary>
        /// ppvOut follows the same rule as the other nint outputs, returning an owned interface
        /// pointer that the caller releases.
        /// </summary>
        unsafe void BindToHandler([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] global::Windows.Win32.System.Com.IBindCtx pbc, global::System.Guid* bhid, global::System.Guid* riid, out nint ppvOut);
        unsafe void GetPropertyStore(global::Windows.Win32.UI.Shell.PropertiesSystem.GETPROPERTYSTOREFLAGS flags, global::System.Guid* riid, out nint ppv);
        unsafe void GetPropertyDescriptionList(global::Windows.Win32.Foundation.PROPERTYKEY* keyType, global::System.Guid* riid, out nint ppv);
        /// <summary>
        /// AttribFlags picks how the attributes of the items are combined before sfgaoMask is
        /// applied to the result.
        /// </summary>
        unsafe void GetAttributes(global::Windows.Win32.UI.Shell.SIATTRIBFLAGS AttribFlags, global::Windows.Win32.System.SystemServices.SFGAO_FLAGS sfgaoMask, global::Windows.Win32.System.SystemServices.SFGAO_FLAGS* psfgaoAttribs);
        void GetCount(out uint pdwNumItems);
        /// <summary>
        /// dwIndex is zero-based and runs up to one less than the count returned by GetCount.
        /// </summary>
        void GetItemAt(uint dwIndex, out global::Windows.Win32.UI.Shell.IShellItem ppsi);
        void EnumItems(out global::Windows.Win32.UI.Shell.IEnumShellItems ppenumShellItems);
    }

    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [global::System.Runtime.InteropServices.ComImport()]
    [global::System.Runtime.InteropServices.InterfaceType(global::System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [global::System.Runtime.InteropServices.Guid("7BF992A9-AF7A-4DBA-B2E5-4D080B1ECBC6")]
    public interface IStorageProviderCopyHook
    {
        /// <summary>
        /// Has no SupportedOSPlatform attribute, unlike the other interfaces here, so the platform
        /// analyzer raises no warning for its callers.
        /// </summary>
        void CopyCallback(global::Windows.Win32.Foundation.HWND hwnd, uint operation, uint flags, global::Windows.Win32.Foundation.PCWSTR srcFile, uint srcAttribs, global::Windows.Win32.Foundation.PCWSTR destFile, uint destAttribs, out uint result);
    }

    /// <summary>
    /// Tells a caller of GetThumbnail how to read the alpha channel of the returned bitmap, with 0
    /// meaning it was not stated.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public enum WTS_ALPHATYPE : int
    {
        WTSAT_UNKNOWN = 0x00000000,
        WTSAT_RGB = 0x00000001,
        WTSAT_ARGB = 0x00000002,
    }
    
    /// <summary>
    /// Marked Flags, so the combine mode in the low bits can be joined with the separate ALLITEMS
    /// bit.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    [global::System.Flags]
    public enum SIATTRIBFLAGS : int
    {
        SIATTRIBFLAGS_AND = 0x00000001,
        SIATTRIBFLAGS_OR = 0x00000002,
        /// <summary>
        /// Equals AND plus OR (1 | 2 = 3), so HasFlag(SIATTRIBFLAGS_AND) is also true for this
        /// value.
        /// </summary>
        SIATTRIBFLAGS_APPCOMPAT = 0x00000003,
        /// <summary>
        /// Masking a value with 3 keeps only the combine mode, so 0x4001 &amp; 3 gives 1, the AND
        /// mode, and drops ALLITEMS.
        /// </summary>
        SIATTRIBFLAGS_MASK = 0x00000003,
        /// <summary>
        /// Lies outside the low two bits, so it can be added to any combine mode without changing
        /// it.
        /// </summary>
        SIATTRIBFLAGS_ALLITEMS = 0x00004000,
    }
}
