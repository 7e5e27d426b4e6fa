// Stand-in for the CsWin32-generated COM and P/Invoke surface (Microsoft.Windows.CsWin32, not served) that 029's
// generated NativeMethods.cs (the friendly-overload extension classes) and SyncErrorBadgeWriter call but do not
// hold: IPropertyStore, IExplorerCommand, IEnumExplorerCommand, IShellIconOverlayIdentifier (UI.Shell), ISearchRoot,
// ISearchViewChangedSink (System.Search), IInspectable (System.WinRT), DeleteObjectSafeHandle, and the DllImports of
// DeleteObject, PSGetPropertyKeyFromName and SHCreateItemFromParsingName, as plain declarations in the generator's shape.
// A COM interface declares its vtable slots in order up to the last one called; types that are only pointed to carry no members.
using System;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.UI.Shell.PropertiesSystem
{
    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("886D8EEB-8CF2-4446-8D02-CDBA1DBDCF99")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPropertyStore
    {
        void GetCount(out uint cProps);
        unsafe void GetAt(uint iProp, PROPERTYKEY* pkey);
        unsafe void GetValue(PROPERTYKEY* key, out global::Windows.Win32.System.Com.StructuredStorage.PROPVARIANT pv);
        unsafe void SetValue(PROPERTYKEY* key, in global::Windows.Win32.System.Com.StructuredStorage.PROPVARIANT propvar);
        void Commit();
    }
}

namespace Windows.Win32.UI.Shell
{
    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("A08CE4D0-FA25-44AB-B57C-C7B1C323E0B9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IExplorerCommand
    {
        unsafe void GetTitle([MarshalAs(UnmanagedType.Interface)] IShellItemArray psiItemArray, PWSTR* ppszName);
        unsafe void GetIcon([MarshalAs(UnmanagedType.Interface)] IShellItemArray psiItemArray, PWSTR* ppszIcon);
        unsafe void GetToolTip([MarshalAs(UnmanagedType.Interface)] IShellItemArray psiItemArray, PWSTR* ppszInfotip);
        unsafe void GetCanonicalName(Guid* pguidCommandName);
    }

    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("A88826F8-186F-4987-AADE-EA0CEF8FBFE8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumExplorerCommand
    {
        [PreserveSig]
        unsafe HRESULT Next(uint celt, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IExplorerCommand[] pUICommand, [Optional] uint* pceltFetched);
    }

    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("0C6C4200-C589-11D0-999A-00C04FD655E1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellIconOverlayIdentifier
    {
        void IsMemberOf(PCWSTR pwszPath, uint dwAttrib);
        void GetOverlayInfo(PWSTR pwszIconFile, int cchMax, out int pIndex, out uint pdwFlags);
    }
}

namespace Windows.Win32.System.Search
{
    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("04C18CCF-1F57-4CBD-88CC-3900F5195CE3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISearchRoot
    {
        void put_Schedule(PCWSTR pszTaskArg);
        unsafe void get_Schedule(PWSTR* ppszTaskArg);
        void put_RootURL(PCWSTR pszURL);
        unsafe void get_RootURL(PWSTR* ppszURL);
        void put_IsHierarchical(BOOL fIsHierarchical);
        unsafe void get_IsHierarchical(BOOL* pfIsHierarchical);
        void put_ProvidesNotifications(BOOL fProvidesNotifications);
        unsafe void get_ProvidesNotifications(BOOL* pfProvidesNotifications);
        void put_UseNotificationsOnly(BOOL fUseNotificationsOnly);
        unsafe void get_UseNotificationsOnly(BOOL* pfUseNotificationsOnly);
        void put_EnumerationDepth(uint dwDepth);
        void get_EnumerationDepth(out uint pdwDepth);
        void put_HostDepth(uint dwDepth);
        void get_HostDepth(out uint pdwDepth);
        void put_FollowDirectories(BOOL fFollowDirectories);
        unsafe void get_FollowDirectories(BOOL* pfFollowDirectories);
        void put_AuthenticationType(int authType);
        void get_AuthenticationType(out int pAuthType);
        void put_User(PCWSTR pszUser);
        unsafe void get_User(PWSTR* ppszUser);
        void put_Password(PCWSTR pszPassword);
    }

    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("AB310581-AC80-11D1-8DF3-00C04FB6EF65")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ISearchViewChangedSink
    {
        unsafe void OnChange(in int pdwDocID, SEARCH_ITEM_CHANGE* pChange, BOOL* pfInView);
    }

    /// <summary>Only pointed to here; the native struct's fields are not read or written.</summary>
    public partial struct SEARCH_ITEM_CHANGE
    {
    }
}

namespace Windows.Win32.System.WinRT
{
    /// <summary>The IID and the method order fix the native vtable (after IUnknown): do not reorder.</summary>
    [ComImport]
    [Guid("AF86E2E0-B12D-4C6A-9C5A-D7AA65101E90")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInspectable
    {
        unsafe void GetIids(out uint iidCount, Guid** iids);
        unsafe void GetRuntimeClassName(HSTRING* className);
        unsafe void GetTrustLevel(TrustLevel* trustLevel);
    }

    public enum TrustLevel
    {
    }
}

namespace Windows.Win32
{
    public class DeleteObjectSafeHandle : SafeHandle
    {
        private static readonly nint INVALID_HANDLE_VALUE = 0;

        public DeleteObjectSafeHandle()
            : base(INVALID_HANDLE_VALUE, ownsHandle: true)
        {
        }

        public DeleteObjectSafeHandle(nint preexistingHandle, bool ownsHandle = true)
            : base(INVALID_HANDLE_VALUE, ownsHandle)
        {
            SetHandle(preexistingHandle);
        }

        public override bool IsInvalid => handle == INVALID_HANDLE_VALUE;

        protected override bool ReleaseHandle()
        {
            return PInvoke.DeleteObject(new global::Windows.Win32.Graphics.Gdi.HGDIOBJ(handle));
        }
    }

    public static partial class PInvoke
    {
        [DllImport("GDI32.dll", ExactSpelling = true)]
        public static extern BOOL DeleteObject(global::Windows.Win32.Graphics.Gdi.HGDIOBJ ho);

        [DllImport("PROPSYS.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern HRESULT PSGetPropertyKeyFromName(string pszName, out PROPERTYKEY ppropkey);

        [DllImport("SHELL32.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        public static extern HRESULT SHCreateItemFromParsingName(string pszPath, [MarshalAs(UnmanagedType.Interface)] global::Windows.Win32.System.Com.IBindCtx pbc, in Guid riid, out nint ppv);
    }
}
