/*
 * Declares an opaque 8-byte native value type, fully covered by its single long field.
 */
using System.Runtime.InteropServices;

namespace msclr.interop.details;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal unsafe struct DetailHandleA
{
    long _storage;
}
