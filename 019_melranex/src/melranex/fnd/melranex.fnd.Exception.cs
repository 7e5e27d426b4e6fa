/*
 * Reserves an opaque 56-byte native block, which UnsafeValueType flags as holding an unmanaged
 * buffer that may overflow.
 */
using System.Runtime.InteropServices;

namespace melranex.fnd;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.CompilerServices.UnsafeValueType]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=56)]
internal unsafe struct Exception
{
    long _storage;
}
