/*
 * Owns the native block behind a ShareLinkUnlockTransaction. The handle frees that block through
 * DestroyShareLinkUnlockTransactionRef and Delete, either when disposed or when finalized. The
 * proxy forwards its explicit Dispose to the handle. Release nulls the pointer, so later Dispose
 * calls find nothing to free.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class ShareLinkUnlockTransactionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeShareLinkUnlockTransaction* _ptr;

    public unsafe ShareLinkUnlockTransactionHandle(Djinni.pi.NativeShareLinkUnlockTransaction* ptr)
    {
        this._ptr = ptr;
    }

    ~ShareLinkUnlockTransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeShareLinkUnlockTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyShareLinkUnlockTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        // With the pointer cleared, a repeated Dispose skips both native calls instead of
        // destroying the same block twice.
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeShareLinkUnlockTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyShareLinkUnlockTransactionRef(native);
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
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
}

namespace ralveria
{
    internal class ShareLinkUnlockTransactionCppProxy : ShareLinkUnlockTransaction, IDisposable
    {
        private readonly ShareLinkUnlockTransactionHandle _cppRefHandle;

        public void ReservedSlot()
        {
        }

        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
            // Only the explicit path touches the handle. With disposing false, the handle's own
            // finalizer is what releases the block.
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
