/*
 * Declares an opaque 32-byte native value type; its long names only the first 8 bytes.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
internal unsafe struct SearchResult
{
    long _storage;
}
