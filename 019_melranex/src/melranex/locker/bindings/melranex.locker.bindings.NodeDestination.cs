/*
 * Reserves an opaque 64-byte native block, which UnsafeValueType flags as holding an unmanaged
 * buffer that may overflow; its long names 8 bytes.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.CompilerServices.UnsafeValueType]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
internal unsafe struct NodeDestination
{
    long _storage;
}
