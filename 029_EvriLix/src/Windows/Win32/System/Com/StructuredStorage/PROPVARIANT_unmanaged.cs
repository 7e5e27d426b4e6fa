/*
 * Mirrors PROPVARIANT field for field: the same tag, the same reserved words and the same offset-0
 * union, with the outer union named _Anonymous_e__Union_unmanaged. Because member types and order
 * match, a PROPVARIANT and a PROPVARIANT_unmanaged at the same address read identical bytes. This
 * is what lets pointer members such as pvarVal, in either struct, address this type. vt remains
 * the only record of the live member, and nothing here allocates, copies or frees what the pointer
 * members refer to. A field change made to one struct has to be made to the other to keep the two
 * layouts equal.
 */
namespace Windows.Win32.System.Com.StructuredStorage;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct PROPVARIANT_unmanaged
{
    /// <summary>
    /// This is the only field, so the struct has exactly the union's size and alignment.
    /// </summary>
    public _Anonymous_e__Union_unmanaged Anonymous;

    /// <summary>
    /// Explicit layout puts decVal and the tagged header at offset 0. A DECIMAL written after vt
    /// overwrites the tag, so vt has to be set last.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct _Anonymous_e__Union_unmanaged
    {
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public _Anonymous_e__Struct_unmanaged Anonymous;

        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public Windows.Win32.Foundation.DECIMAL decVal;

        /// <summary>
        /// The default sequential layout applies: vt first, then the three reserved words, then the
        /// value union, in native order.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
        public struct _Anonymous_e__Struct_unmanaged
        {
            /// <summary>
            /// A reader that ignores this tag will reinterpret whatever bytes the last writer left
            /// in the union.
            /// </summary>
            public Windows.Win32.System.Variant.VARENUM vt;

            /// <summary>
            /// The reserved words carry no value but keep the union at its native offset. Removing
            /// one shifts every value member.
            /// </summary>
            public ushort wReserved1;

            public ushort wReserved2;

            public ushort wReserved3;

            public _Anonymous_e__Union_unmanaged Anonymous;

            /// <summary>
            /// All members sit at offset 0, so the union's size is that of its largest member. A
            /// narrower write leaves the higher bytes from earlier writes untouched.
            /// </summary>
            [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public struct _Anonymous_e__Union_unmanaged
            {
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.CHAR cVal;

                /// <summary>
                /// Writing bVal = 0xFF after lVal = 0 leaves lVal reading 255, because only the
                /// first byte changes.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public byte bVal;

                /// <summary>
                /// iVal and uiVal share two bytes, so uiVal = 40000 reads back as iVal = -25536.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public short iVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public ushort uiVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public int lVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public uint ulVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public int intVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public uint uintVal;

                /// <summary>
                /// hVal = -1 reads as uhVal = 18446744073709551615, with every bit set.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public long hVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public ulong uhVal;

                /// <summary>
                /// Writing fltVal replaces only the first four bytes of the storage that dblVal,
                /// hVal and uhVal read.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public float fltVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public double dblVal;

                /// <summary>
                /// boolVal and the next member share type and offset, so either name reads the same
                /// bits.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.VARIANT_BOOL boolVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.VARIANT_BOOL __OBSOLETE__VARIANT_BOOL;

                /// <summary>
                /// scode is an int at the same place as lVal and intVal. Its meaning comes only
                /// from vt.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public int scode;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CY cyVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public double date;

                /// <summary>
                /// filetime spans eight bytes, with the low half at offset 0 and the high half at
                /// offset 4. These are the same bits that hVal and uhVal expose.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public global::System.Runtime.InteropServices.ComTypes.FILETIME filetime;

                /// <summary>
                /// Pointer members follow the process bitness, so in a 32-bit process they cover
                /// only the first four bytes of the union.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe global::System.Guid* puuid;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe CLIPDATA* pclipdata;

                /// <summary>
                /// bstrVal, pszVal and pwszVal hold string addresses. This struct neither allocates
                /// nor frees the strings.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.BSTR bstrVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public BSTRBLOB bstrblobVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public BLOB blob;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.PSTR pszVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.PWSTR pwszVal;

                /// <summary>
                /// No reference counting happens on assignment, so holding punkVal here does not by
                /// itself keep the object alive.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IUnknown* punkVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IDispatch_unmanaged* pdispVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IStream_unmanaged* pStream;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IStorage_unmanaged* pStorage;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe VERSIONEDSTREAM_unmanaged* pVersionedStream;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe SAFEARRAY* parray;

                /// <summary>
                /// The counted members from here on share offset 0 with everything above. Writing
                /// one overwrites any scalar or pointer value stored earlier.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAC cac;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAUB caub;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAI cai;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAUI caui;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAL cal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAUL caul;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAH cah;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAUH cauh;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAFLT caflt;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CADBL cadbl;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CABOOL cabool;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CASCODE cascode;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CACY cacy;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CADATE cadate;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAFILETIME cafiletime;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CACLSID cauuid;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CACLIPDATA caclipdata;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CABSTR cabstr;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CABSTRBLOB cabstrblob;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CALPSTR calpstr;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CALPWSTR calpwstr;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAPROPVARIANT_unmanaged capropvar;

                /// <summary>
                /// pcVal repeats pszVal's type and offset, and only vt separates the two uses.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.PSTR pcVal;

                /// <summary>
                /// The by-reference members point to storage held elsewhere. Writing through pbVal
                /// changes that storage, and the pointee must stay valid while this value is in
                /// use.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe byte* pbVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe short* piVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe ushort* puiVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe int* plVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe uint* pulVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe int* pintVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe uint* puintVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe float* pfltVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe double* pdblVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe Windows.Win32.Foundation.VARIANT_BOOL* pboolVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe Windows.Win32.Foundation.DECIMAL* pdecVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe int* pscode;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe CY* pcyVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe double* pdate;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe Windows.Win32.Foundation.BSTR* pbstrVal;

                /// <summary>
                /// ppunkVal and the other double pointers address a slot that holds a pointer.
                /// Writing through them replaces that slot's pointer.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IUnknown** ppunkVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IDispatch_unmanaged** ppdispVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe SAFEARRAY** pparray;

                /// <summary>
                /// pvarVal points to this same type, so one value can refer to another. The pointee
                /// is stored elsewhere, which keeps this struct's size fixed.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe PROPVARIANT_unmanaged* pvarVal;
            }
        }
    }
}
