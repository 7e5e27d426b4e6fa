/*
 * Declares an opaque 24-byte native value type; its long names only the first third.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
internal unsafe struct NodeReference
{
    long _storage;
}
