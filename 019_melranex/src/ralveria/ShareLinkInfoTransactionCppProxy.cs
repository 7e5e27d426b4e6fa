/*
 * Manages the lifetime of the native object behind a ShareLinkInfoTransaction. The handle stores
 * it as an InfoCallbackHolder pointer and frees it with DestroyShareLinkInfoTransactionRef and
 * then Delete. The explicit Dispose path clears the pointer afterwards; the finalizer path only
 * frees it. The proxy owns one handle and disposes it only when disposed explicitly.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class ShareLinkInfoTransactionHandle : IDisposable
{
    private unsafe Djinni.pi.InfoCallbackHolder* _ptr;

    public unsafe ShareLinkInfoTransactionHandle(Djinni.pi.InfoCallbackHolder* ptr)
    {
        this._ptr = ptr;
    }

    ~ShareLinkInfoTransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.InfoCallbackHolder* native = this._ptr;
        if (native != null)
        {
            // The destroy function is handed the live block, so it has to run before Delete
            // releases the memory.
            NativeMethods.DestroyShareLinkInfoTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.InfoCallbackHolder* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyShareLinkInfoTransactionRef(native);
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
        // KeepAlive holds this handle reachable through the end of Dispose, so the finalizer
        // cannot run while the native release is in progress.
        System.GC.KeepAlive(this);
    }
}

namespace ralveria
{
    internal class ShareLinkInfoTransactionCppProxy : ShareLinkInfoTransaction, IDisposable
    {
        private readonly ShareLinkInfoTransactionHandle _cppRefHandle;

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
