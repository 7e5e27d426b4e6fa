/*
 * Declares an opaque 40-byte native value type; its long names only the first 8 of the 40 bytes.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
internal unsafe struct DropLinkCreationResult
{
    long _storage;
}
