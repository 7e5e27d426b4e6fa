/*
 * Wraps a native thumbnails transaction block for managed code. ThumbnailsTransactionHandle
 * releases it by calling the destroy function and then Delete, from Dispose or from the finalizer.
 * ThumbnailsTransactionCppProxy exposes the block as a ThumbnailsTransaction and disposes its
 * handle when disposed explicitly. After Release the pointer is null and further disposal has no
 * effect.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class ThumbnailsTransactionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeThumbnailsTransaction* _ptr;

    public unsafe ThumbnailsTransactionHandle(Djinni.pi.NativeThumbnailsTransaction* ptr)
    {
        this._ptr = ptr;
    }

    ~ThumbnailsTransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeThumbnailsTransaction* native = this._ptr;
        if (native != null)
        {
            // Destroy runs first because it reads the block that Delete is about to free.
            NativeMethods.DestroyThumbnailsTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeThumbnailsTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyThumbnailsTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        System.GC.KeepAlive(this);
    }

    protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            this.Release();
        }
        else
        {
            this.ReleaseFromFinalizer();
        }
    }

    public void Dispose()
    {
        this.Dispose(true);
        // Suppressing finalization only after the release means the finalizer never repeats a
        // release that has already finished.
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
}

namespace ralveria
{
    internal class ThumbnailsTransactionCppProxy : ThumbnailsTransaction, IDisposable
    {
        private readonly ThumbnailsTransactionHandle _cppRefHandle;

        public void ReservedSlot()
        {
        }

        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)this._cppRefHandle).Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
}
