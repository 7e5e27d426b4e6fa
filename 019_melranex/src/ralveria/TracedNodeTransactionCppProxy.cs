/*
 * Gives a native traced-node transaction block a managed lifetime. TracedNodeTransactionHandle
 * frees the block with DestroyTracedNodeTransactionRef and Delete, whether it is disposed or
 * finalized. TracedNodeTransactionCppProxy presents the block as a TracedNodeTransaction and
 * disposes the handle only when it is disposed explicitly. The explicit path also clears the
 * pointer, so later calls do nothing.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class TracedNodeTransactionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeTracedNodeTransaction* _ptr;

    public unsafe TracedNodeTransactionHandle(Djinni.pi.NativeTracedNodeTransaction* ptr)
    {
        this._ptr = ptr;
    }

    ~TracedNodeTransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeTracedNodeTransaction* native = this._ptr;
        if (native != null)
        {
            // The destroy call still uses the block, so it must run before Delete frees it.
            NativeMethods.DestroyTracedNodeTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeTracedNodeTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyTracedNodeTransactionRef(native);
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
    internal class TracedNodeTransactionCppProxy : TracedNodeTransaction, IDisposable
    {
        private readonly TracedNodeTransactionHandle _cppRefHandle;

        public void ReservedSlot()
        {
        }

        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
            // A false disposing argument releases nothing here; the handle's finalizer handles
            // that case.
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
