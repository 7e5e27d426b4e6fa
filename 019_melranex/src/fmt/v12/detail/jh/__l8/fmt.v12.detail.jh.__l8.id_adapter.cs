/*
 * Declares an opaque 16-byte native value type; its long names only bytes 0 to 7.
 */
using System.Runtime.InteropServices;

namespace fmt.v12.detail.jh.__l8;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct id_adapter
{
    long _storage;
}
