/*
 * Owns a block of the requested number of bytes from the COM task allocator, exposed as a raw
 * pointer or as a Span<byte>. SafeCoTaskMemory frees the block on Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace EvriLix.CloudFilter;

internal class UnmanagedMemory : SafeCoTaskMemory
{
    public UnmanagedMemory(int size) : base()
    {
        Size = (uint)size;
        // AllocCoTaskMem leaves the allocated bytes uninitialized.
        Ptr = Marshal.AllocCoTaskMem(size);
    }

    public unsafe void* Pointer
    {
        get
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName, "The memory was freed up.");
            }
            return (void*)Ptr;
        }
    }

    public uint Size { get; private set; }

    public static unsafe implicit operator void*(UnmanagedMemory instance)
    {
        return instance.Pointer;
    }

    public static unsafe implicit operator Span<byte>(UnmanagedMemory instance)
    {
        // The span length comes from Size, so it covers exactly the allocated bytes.
        return new Span<byte>(instance.Pointer, (int)instance.Size);
    }
}
