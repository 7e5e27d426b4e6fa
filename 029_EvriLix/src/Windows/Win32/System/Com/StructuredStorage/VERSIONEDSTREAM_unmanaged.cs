/*
 * Pairs a version GUID with a raw stream interface pointer, which PROPVARIANT reaches through
 * pVersionedStream.
 */
namespace Windows.Win32.System.Com.StructuredStorage;

[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.321+b0f1e799e6.RR")]
public struct VERSIONEDSTREAM_unmanaged
{
    public global::System.Guid guidVersion;

    public unsafe IStream_unmanaged* pStream;
}
