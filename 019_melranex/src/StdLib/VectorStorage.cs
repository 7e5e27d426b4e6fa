/*
 * Declares fixed-size layouts for a native vector and two reallocation guards, with static helpers
 * that pass raw pointers on to Module1 routines. Only the first 8 bytes are named, and
 * StructLayout Size fixes the rest.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
namespace StdLib
{
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct VectorStorage
{
    private long _first;
    [SpecialName]
    public static unsafe void MoveAssign(VectorStorage* target, VectorStorage* source)
    {
        // A null target skips the call, while Destroy forwards its pointer unchecked.
        if (target != null)
        {
            Module1.vix(target, source);
        }
    }
    [SpecialName]
    public static unsafe void Destroy(VectorStorage* value)
    {
        Module1.vje(value);
    }
    [StructLayout(LayoutKind.Sequential, Size = 40)]
    [NativeCppClass]
    internal struct _Reallocation_guard
    {
        private long _first;
    }
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct _Simple_reallocation_guard
    {
        private long _first;
    }
}
}
