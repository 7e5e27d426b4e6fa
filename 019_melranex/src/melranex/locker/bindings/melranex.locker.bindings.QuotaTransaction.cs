/*
 * Declares an opaque 8-byte native value type, filled completely by its single long.
 */
using System.Runtime.InteropServices;

namespace melranex.locker.bindings;

[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
internal unsafe struct QuotaTransaction
{
    long _storage;
}
