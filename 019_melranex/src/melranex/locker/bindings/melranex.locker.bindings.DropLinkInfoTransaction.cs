/*
 * Declares an opaque 8-byte native value type; its one long fills all eight bytes exactly.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal unsafe struct DropLinkInfoTransaction
{
    long _storage;
}
