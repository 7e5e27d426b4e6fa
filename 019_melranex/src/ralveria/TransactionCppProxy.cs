/*
 * Links a native transaction block to a managed Transaction. TransactionHandle stores the pointer
 * and releases it through DestroyTransactionRef and Delete, from Dispose or from its finalizer.
 * TransactionCppProxy forwards its explicit disposal to the handle. Release clears the pointer
 * afterwards, so disposing twice frees the block only once.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class TransactionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeTransaction* _ptr;

    public unsafe TransactionHandle(Djinni.pi.NativeTransaction* ptr)
    {
        this._ptr = ptr;
    }

    ~TransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        // Without this reset, a second Dispose would pass the already freed block to the destroy
        // call again.
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyTransactionRef(native);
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
    internal class TransactionCppProxy : Transaction, IDisposable
    {
        private readonly TransactionHandle _cppRefHandle;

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
