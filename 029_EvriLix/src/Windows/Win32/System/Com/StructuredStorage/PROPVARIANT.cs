/*
 * Holds one typed value in the native PROPVARIANT layout. A vt tag and three reserved words are
 * followed by a union whose members all start at the same byte, so vt is the only record of which
 * member holds the value. A value is stored by setting vt and writing the matching union member,
 * both reached through the nested Anonymous fields. The struct has no methods, so it never
 * allocates, copies the target of, or frees anything its pointer members refer to. Copying the
 * struct copies only those addresses. PROPVARIANT_unmanaged has the same fields in the same order,
 * and pvarVal points to it.
 */
namespace Windows.Win32.System.Com.StructuredStorage;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct PROPVARIANT
{
    /// <summary>
    /// This is the only field, so the struct's size and layout are exactly those of the union
    /// below.
    /// </summary>
    public _Anonymous_e__Union Anonymous;

    /// <summary>
    /// Explicit layout with both members at offset 0 makes decVal overlay the header, vt included.
    /// A DECIMAL must therefore be written before vt is set, or the write erases the tag.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
    [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
    public struct _Anonymous_e__Union
    {
        /// <summary>
        /// This is the tagged form: the header fields followed by the value union.
        /// </summary>
        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public _Anonymous_e__Struct_unmanaged Anonymous;

        [global::System.Runtime.InteropServices.FieldOffset(0)]
        public Windows.Win32.Foundation.DECIMAL decVal;

        /// <summary>
        /// With no layout attribute, the default sequential layout keeps vt, the reserved words and
        /// the value union in declaration order. Reordering these fields would move every value
        /// away from where native code expects it.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
        public struct _Anonymous_e__Struct_unmanaged
        {
            /// <summary>
            /// The tag names which union member below holds the value. Nothing in this struct
            /// checks that a reader uses the matching member.
            /// </summary>
            public Windows.Win32.System.Variant.VARENUM vt;

            /// <summary>
            /// The three reserved words are part of the native layout and place the union at its
            /// expected offset. They must stay even though nothing here reads them.
            /// </summary>
            public ushort wReserved1;

            public ushort wReserved2;

            public ushort wReserved3;

            public _Anonymous_e__Union_unmanaged Anonymous;

            /// <summary>
            /// Every member starts at offset 0. The union is as large as its largest member, and
            /// writing any member overwrites the leading bytes of all the others.
            /// </summary>
            [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit)]
            [global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
            public struct _Anonymous_e__Union_unmanaged
            {
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.CHAR cVal;

                /// <summary>
                /// bVal shares its byte with cVal and with the low byte of every wider integer
                /// member. After lVal = 0x01020304, bVal reads 0x04 on little-endian Windows.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public byte bVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public short iVal;

                /// <summary>
                /// uiVal reinterprets iVal's two bytes, so iVal = -1 reads back as uiVal = 65535.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public ushort uiVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public int lVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public uint ulVal;

                /// <summary>
                /// intVal and lVal have the same type and offset, as do uintVal and ulVal. Only vt
                /// tells them apart.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public int intVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public uint uintVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public long hVal;

                /// <summary>
                /// uhVal exposes the raw bits of the 8-byte members. After dblVal = 1.0, uhVal
                /// reads 0x3FF0000000000000 under IEEE 754.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public ulong uhVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public float fltVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public double dblVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.VARIANT_BOOL boolVal;

                /// <summary>
                /// This member shares both type and offset with boolVal, so writing either one sets
                /// both.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.VARIANT_BOOL __OBSOLETE__VARIANT_BOOL;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public int scode;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CY cyVal;

                /// <summary>
                /// date is a double at the same offset as dblVal, so the stored bits cannot show
                /// which was meant. Only vt decides.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public double date;

                /// <summary>
                /// filetime's low half and then its high half line up with uhVal. On little-endian,
                /// uhVal equals (high &lt;&lt; 32) | low.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public global::System.Runtime.InteropServices.ComTypes.FILETIME filetime;

                /// <summary>
                /// From here on, pointer-typed members store only an address. The pointee must
                /// outlive every read through this value, and nothing here releases it.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe global::System.Guid* puuid;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe CLIPDATA* pclipdata;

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
                /// Storing or copying an interface pointer here does no reference counting; the
                /// struct holds the address and nothing more.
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
                /// The CA-prefixed members are separate types that share offset 0 with the scalar
                /// members. As with every member, vt alone says whether one of them is in use.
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

                /// <summary>
                /// capropvar has the _unmanaged counted type, in line with pvarVal below.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public CAPROPVARIANT_unmanaged capropvar;

                /// <summary>
                /// pcVal and pszVal are both PSTR at offset 0, so which one applies is decided only
                /// by vt.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public Windows.Win32.Foundation.PSTR pcVal;

                /// <summary>
                /// The single-star members from here hold the address of a value stored elsewhere.
                /// Writing through them changes that storage, not this struct.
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
                /// Each double pointer holds the address of a slot that itself holds an interface
                /// or array pointer. Writing through it replaces the pointer in that slot.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IUnknown** ppunkVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe IDispatch_unmanaged** ppdispVal;

                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe SAFEARRAY** pparray;

                /// <summary>
                /// pvarVal points to PROPVARIANT_unmanaged, whose layout matches this struct field
                /// for field, so the bytes it addresses read the same way as a PROPVARIANT.
                /// </summary>
                [global::System.Runtime.InteropServices.FieldOffset(0)]
                public unsafe PROPVARIANT_unmanaged* pvarVal;
            }
        }
    }
}
