/*
 * Declares an opaque 8-byte native value type whose single long field fills it exactly.
 */
using System.Runtime.InteropServices;

namespace fmt.v12.detail.jf.__l2;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal unsafe struct accessor
{
    long _storage;
}
