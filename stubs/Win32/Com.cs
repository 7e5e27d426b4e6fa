// Stand-in for the CsWin32-generated COM surface (Microsoft.Windows.CsWin32, not served) that 029's
// generated files (PROPVARIANT, IBindCtx, IEnumMoniker, the Shell interfaces of PropertiesSystem/Windows.cs) and the
// shell thumbnail handlers name but do not hold: IShellItem, IEnumShellItems, IExtractImage, the enums they take, the
// counted arrays of PROPVARIANT and the unmanaged interface structs that it points to, and the types that the generated
// BINDPTR_unmanaged, DISPPARAMS_unmanaged and ELEMDESC_unmanaged name (TYPEDESC, PARAMDESC_unmanaged; the rest only
// pointed to). Interfaces that nothing here calls (IRunningObjectTable, IMoniker) are declared with their IID only.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;

namespace Windows.Win32.System.Com
{
    [ComImport]
    [Guid("00000010-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRunningObjectTable
    {
    }

    [ComImport]
    [Guid("0000000F-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMoniker
    {
    }

    /// <summary>A raw COM interface pointer target: the object starts with its vtable pointer.</summary>
    public unsafe partial struct IUnknown
    {
        public void** lpVtbl;
    }

    public unsafe partial struct IStream_unmanaged
    {
        public void** lpVtbl;
    }

    public unsafe partial struct IStorage_unmanaged
    {
        public void** lpVtbl;
    }

    public unsafe partial struct IDispatch_unmanaged
    {
        public void** lpVtbl;
    }

    public unsafe partial struct ITypeComp_unmanaged
    {
        public void** lpVtbl;
    }

    /// <summary>Only pointed to (BINDPTR_unmanaged); the native struct's fields are not read or written.</summary>
    public partial struct FUNCDESC_unmanaged
    {
    }

    /// <summary>Only pointed to (BINDPTR_unmanaged); the native struct's fields are not read or written.</summary>
    public partial struct VARDESC_unmanaged
    {
    }

    /// <summary>Held by value in ELEMDESC_unmanaged: a pointer-sized union and the type tag. Nothing reads its fields.</summary>
    public partial struct TYPEDESC
    {
        public _Anonymous_e__Union Anonymous;
        public global::Windows.Win32.System.Variant.VARENUM vt;

        [StructLayout(LayoutKind.Explicit)]
        public partial struct _Anonymous_e__Union
        {
            [FieldOffset(0)]
            public unsafe TYPEDESC* lptdesc;
            [FieldOffset(0)]
            public uint hreftype;
        }
    }

    public partial struct SAFEARRAYBOUND
    {
        public uint cElements;
        public int lLbound;
    }

    public unsafe partial struct SAFEARRAY
    {
        public ushort cDims;
        public ushort fFeatures;
        public uint cbElements;
        public uint cLocks;
        public void* pvData;
        public VariableLengthInlineArray<SAFEARRAYBOUND> rgsabound;
    }
}

namespace Windows.Win32.System.Com.StructuredStorage
{
    public unsafe partial struct BSTRBLOB { public uint cbSize; public byte* pData; }
    public unsafe partial struct CLIPDATA { public uint cbSize; public int ulClipFmt; public byte* pClipData; }
    public unsafe partial struct CAC { public uint cElems; public PSTR pElems; }
    public unsafe partial struct CAUB { public uint cElems; public byte* pElems; }
    public unsafe partial struct CAI { public uint cElems; public short* pElems; }
    public unsafe partial struct CAUI { public uint cElems; public ushort* pElems; }
    public unsafe partial struct CAL { public uint cElems; public int* pElems; }
    public unsafe partial struct CAUL { public uint cElems; public uint* pElems; }
    public unsafe partial struct CAH { public uint cElems; public long* pElems; }
    public unsafe partial struct CAUH { public uint cElems; public ulong* pElems; }
    public unsafe partial struct CAFLT { public uint cElems; public float* pElems; }
    public unsafe partial struct CADBL { public uint cElems; public double* pElems; }
    public unsafe partial struct CADATE { public uint cElems; public double* pElems; }
    public unsafe partial struct CACY { public uint cElems; public CY* pElems; }
    public unsafe partial struct CABOOL { public uint cElems; public VARIANT_BOOL* pElems; }
    public unsafe partial struct CASCODE { public uint cElems; public int* pElems; }
    public unsafe partial struct CABSTR { public uint cElems; public BSTR* pElems; }
    public unsafe partial struct CABSTRBLOB { public uint cElems; public BSTRBLOB* pElems; }
    public unsafe partial struct CALPSTR { public uint cElems; public PSTR* pElems; }
    public unsafe partial struct CALPWSTR { public uint cElems; public PWSTR* pElems; }
    public unsafe partial struct CAFILETIME { public uint cElems; public global::System.Runtime.InteropServices.ComTypes.FILETIME* pElems; }
    public unsafe partial struct CACLIPDATA { public uint cElems; public CLIPDATA* pElems; }
    public unsafe partial struct CACLSID { public uint cElems; public Guid* pElems; }
    public unsafe partial struct CAPROPVARIANT_unmanaged { public uint cElems; public PROPVARIANT_unmanaged* pElems; }
}

namespace Windows.Win32.System.Variant
{
    /// <summary>Only pointed to (DISPPARAMS_unmanaged); the native struct's fields are not read or written.</summary>
    public partial struct VARIANT_unmanaged
    {
    }

    public enum VARENUM : ushort
    {
        VT_EMPTY = 0,
        VT_UI4 = 19,
    }
}

namespace Windows.Win32.System.Ole
{
    /// <summary>Held by value in ELEMDESC_unmanaged's union. Nothing reads its fields.</summary>
    public unsafe partial struct PARAMDESC_unmanaged
    {
        public PARAMDESCEX_unmanaged* pparamdescex;
        public PARAMFLAGS wParamFlags;
    }

    /// <summary>Only pointed to; the native struct's fields are not read or written.</summary>
    public partial struct PARAMDESCEX_unmanaged
    {
    }

    [Flags]
    public enum PARAMFLAGS : ushort
    {
    }
}

namespace Windows.Win32.System.SystemServices
{
    [Flags]
    public enum SFGAO_FLAGS : uint
    {
        SFGAO_FOLDER = 0x20000000,
        SFGAO_FILESYSTEM = 0x40000000,
    }
}

namespace Windows.Win32.UI.Shell.PropertiesSystem
{
    [Flags]
    public enum GETPROPERTYSTOREFLAGS
    {
        GPS_DEFAULT = 0x00000000,
        GPS_READWRITE = 0x00000002,
        GPS_EXTRINSICPROPERTIESONLY = 0x00040000,
    }
}

namespace Windows.Win32.UI.Shell
{
    public enum SIGDN
    {
        SIGDN_NORMALDISPLAY = 0,
        SIGDN_FILESYSPATH = unchecked((int)0x80058000),
    }

    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellItem
    {
        unsafe void BindToHandler([MarshalAs(UnmanagedType.Interface)] global::Windows.Win32.System.Com.IBindCtx pbc, Guid* bhid, Guid* riid, out nint ppv);
        void GetParent(out IShellItem ppsi);
        unsafe void GetDisplayName(SIGDN sigdnName, PWSTR* ppszName);
        unsafe void GetAttributes(global::Windows.Win32.System.SystemServices.SFGAO_FLAGS sfgaoMask, global::Windows.Win32.System.SystemServices.SFGAO_FLAGS* psfgaoAttribs);
        void Compare([MarshalAs(UnmanagedType.Interface)] IShellItem psi, uint hint, out int piOrder);
    }

    [ComImport]
    [Guid("70629033-E363-4A28-A567-0DB78006E6D7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumShellItems
    {
        unsafe void Next(uint celt, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IShellItem[] rgelt, [Optional] uint* pceltFetched);
    }

    /// <summary>The IID and the method order fix the native vtable: do not reorder.</summary>
    [ComImport]
    [Guid("BB2E617C-0920-11D1-9A0B-00C04FC2D6C1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IExtractImage
    {
        unsafe void GetLocation(PWSTR pszPathBuffer, uint cch, ref uint pdwPriority, SIZE* prgSize, uint dwRecClrDepth, ref uint pdwFlags);
        unsafe void Extract(global::Windows.Win32.Graphics.Gdi.HBITMAP* phBmpThumbnail);
    }
}
