/*
 * Reserves an opaque 112-byte native block; its long names only the first 8, leaving 104 unnamed.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=112)]
internal unsafe struct DropLinkSettings
{
    long _storage;
}
