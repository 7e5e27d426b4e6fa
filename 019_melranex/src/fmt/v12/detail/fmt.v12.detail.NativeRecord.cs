/*
 * Reserves fixed-size, opaque blocks of memory for native code: the outer struct and each of its
 * thirty-one nested slot structs take exactly 16 bytes. None of these types declares a method, so
 * managed code can only allocate, copy, or pass the blocks by value or by pointer. Any work on the
 * bytes themselves goes through unsafe pointer access or native calls. The nested types are
 * declarations, not fields, so they add nothing to the outer struct's size. The pinned sizes must
 * match the native code that reads or writes these blocks, because a mismatch makes copies
 * truncate or overrun.
 */
using System.Runtime.InteropServices;

namespace fmt.v12.detail;

/// <summary>
/// NativeCppClass marks the type for the runtime as a native C++ class. Size=16 makes sizeof and
/// Marshal.SizeOf report 16 bytes, although the only declared field takes 8. Under sequential
/// layout that field sits at offset 0, so bytes 8 through 15 are reserved space with no managed
/// name.
/// </summary>
[global::System.Runtime.CompilerServices.NativeCppClass]
[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
internal unsafe struct NativeRecord
{
    /// <summary>
    /// The long names only the first 8 of the 16 bytes. Element n of an array of NativeRecord
    /// starts at n times 16 bytes, so element 3 begins at byte offset 48.
    /// </summary>
    long _storage;

    /// <summary>
    /// Explicit layout with a declared Size gives each slot the same 16-byte footprint as
    /// NativeRecord. The slot types differ only in name, so a pointer to one can be read as another
    /// without changing how many bytes are covered. Nesting them inside NativeRecord only scopes
    /// their names.
    /// </summary>
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot01
    {
        /// <summary>
        /// Explicit layout requires an offset on every field. FieldOffset(0) puts the long at the
        /// start of the slot, and the Size setting leaves bytes 8 to 15 unnamed.
        /// </summary>
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot02
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot03
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot04
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot05
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot06
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot07
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot08
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot09
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot10
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot11
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot12
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot13
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot14
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot15
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot16
    {
        [FieldOffset(0)]
        long _storage;
    }

    /// <summary>
    /// Every slot copies by value as 16 bytes, so all thirty-one placed back to back would take 31
    /// × 16 = 496 bytes.
    /// </summary>
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot17
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot18
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot19
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot20
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot21
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot22
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot23
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot24
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot25
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot26
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot27
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot28
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot29
    {
        [FieldOffset(0)]
        long _storage;
    }

    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot30
    {
        [FieldOffset(0)]
        long _storage;
    }

    /// <summary>
    /// A new slot type keeps the shared footprint only if it repeats this exact pattern: explicit
    /// layout, Size=16, and a long at offset 0.
    /// </summary>
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Explicit, Size=16)]
    internal struct NativeSlot31
    {
        /// <summary>
        /// As in every other slot, reading this long through a pointer gives back the slot's first
        /// 8 bytes as one 64-bit integer.
        /// </summary>
        [FieldOffset(0)]
        long _storage;
    }
}
