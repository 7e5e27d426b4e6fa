/*
 * Declares an opaque 32-byte native value type; its long names just the first quarter.
 */
using System.Runtime.InteropServices;

namespace ralveria;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
internal unsafe struct EventReceiverCsProxy
{
    long _storage;
}
