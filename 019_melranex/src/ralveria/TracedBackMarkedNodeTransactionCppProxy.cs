/*
 * Holds a native traced-back-marked-node transaction for managed code. The handle owns the pointer
 * and frees it once through the destroy call and Delete, either from an explicit Dispose or from
 * its finalizer. The proxy exposes the block as a TracedBackMarkedNodeTransaction and passes its
 * explicit disposal to the handle. Release sets the pointer to null, so repeated disposal is
 * skipped.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class TracedBackMarkedNodeTransactionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeTracedBackMarkedNodeTransaction* _ptr;

    public unsafe TracedBackMarkedNodeTransactionHandle(Djinni.pi.NativeTracedBackMarkedNodeTransaction* ptr)
    {
        this._ptr = ptr;
    }

    ~TracedBackMarkedNodeTransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeTracedBackMarkedNodeTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyTracedBackMarkedNodeTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        // A null pointer is how a later Release or Dispose knows the block is already gone.
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeTracedBackMarkedNodeTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyTracedBackMarkedNodeTransactionRef(native);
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
        // KeepAlive keeps the handle reachable until this method ends, so its finalizer cannot
        // overlap the native release above.
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
}

namespace ralveria
{
    internal class TracedBackMarkedNodeTransactionCppProxy : TracedBackMarkedNodeTransaction, IDisposable
    {
        private readonly TracedBackMarkedNodeTransactionHandle _cppRefHandle;

        public void ReservedSlot()
        {
        }

        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
            // On the non-disposing path the proxy leaves the handle to its own finalizer.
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
