/*
 * Connects a native share-link creation transaction block to a managed
 * ShareLinkCreationTransaction. The handle holds the pointer and runs the destroy call followed by
 * Delete, either from Dispose or from its finalizer. The proxy forwards its explicit disposal to
 * the handle. A disposed handle keeps a null pointer, so any later release does nothing.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class ShareLinkCreationTransactionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeShareLinkCreationTransaction* _ptr;

    public unsafe ShareLinkCreationTransactionHandle(Djinni.pi.NativeShareLinkCreationTransaction* ptr)
    {
        this._ptr = ptr;
    }

    ~ShareLinkCreationTransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeShareLinkCreationTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyShareLinkCreationTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        // Clearing the pointer makes repeated Release calls harmless: the next call finds null and
        // leaves the native side alone.
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeShareLinkCreationTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyShareLinkCreationTransactionRef(native);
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
        // Dispose(true) frees the block before finalization is suppressed. If the release throws,
        // SuppressFinalize is never reached and the finalizer stays registered.
        this.Dispose(true);
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
}

namespace ralveria
{
    internal class ShareLinkCreationTransactionCppProxy : ShareLinkCreationTransaction, IDisposable
    {
        private readonly ShareLinkCreationTransactionHandle _cppRefHandle;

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
