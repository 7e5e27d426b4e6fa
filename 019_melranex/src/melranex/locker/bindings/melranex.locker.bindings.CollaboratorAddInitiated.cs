/*
 * Declares an opaque 16-byte native value type; its long names only the first 8 of those bytes.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct CollaboratorAddInitiated
{
    long _storage;
}
