using System;
using System.Runtime.InteropServices;

namespace EvriLix.CloudFilter;

/// <summary>
/// Base class that owns a block of COM task memory in Ptr and frees it exactly once.
/// </summary>
internal abstract class SafeCoTaskMemory : IDisposable
{
    protected bool IsDisposed;
    protected IntPtr Ptr = IntPtr.Zero;

    protected SafeCoTaskMemory() { }

    /// <param name="disposing">True if called from disposal, false if from finalizer.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!IsDisposed)
        {
            // This also runs from the finalizer, so memory a caller never disposed is still
            // released.
            Marshal.FreeCoTaskMem(Ptr);
            IsDisposed = true;
        }
    }

    /// <summary>
    /// Disposes of the memory.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~SafeCoTaskMemory()
    {
        Dispose(false);
    }
}
