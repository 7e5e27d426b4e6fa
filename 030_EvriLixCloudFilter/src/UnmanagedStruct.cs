/*
 * Copies a struct into COM task memory and exposes it as a typed pointer or as byte spans. The
 * block is freed through SafeCoTaskMemory.
 */
using System;
using System.Runtime.InteropServices;

namespace EvriLix.CloudFilter;

internal class UnmanagedStruct<T> : SafeCoTaskMemory where T : struct
{
    public UnmanagedStruct(T structure) : base()
    {
        // Marshal.SizeOf gives the marshaled size. That is the size StructureToPtr writes and the
        // size the spans cover.
        int size = Marshal.SizeOf(structure);
        Size = (uint)size;

        Ptr = Marshal.AllocCoTaskMem(size);
        // The last argument is false because the block is freshly allocated and has no old
        // contents to release.
        Marshal.StructureToPtr(structure, Ptr, false);
    }

    public unsafe T* Pointer
    {
        get
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The memory was freed up.");
            }
            return (T*)Ptr;
        }
    }

    public uint Size { get; private set; }

    public static unsafe implicit operator T*(UnmanagedStruct<T> instance)
    {
        return instance.Pointer;
    }

    public static unsafe implicit operator Span<byte>(UnmanagedStruct<T> instance)
    {
        return new Span<byte>(instance.Pointer, (int)instance.Size);
    }

    public static unsafe implicit operator ReadOnlySpan<byte>(UnmanagedStruct<T> instance)
    {
        return new ReadOnlySpan<byte>(instance.Pointer, (int)instance.Size);
    }
}
