/*
 * Reserves an opaque 120-byte native block; its lone long names just the first 8 bytes.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=120)]
internal unsafe struct FirstSessionActivity
{
    long _storage;
}
