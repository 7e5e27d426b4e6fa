/*
 * Couples a native unlock transaction block to a managed UnlockTransaction.
 * UnlockTransactionHandle frees the block by calling the destroy function and then Delete, through
 * Dispose or through its finalizer. UnlockTransactionCppProxy disposes the handle only when it is
 * disposed explicitly. Once Release has run, the null pointer makes any further disposal a no-op.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class UnlockTransactionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeUnlockTransaction* _ptr;

    public unsafe UnlockTransactionHandle(Djinni.pi.NativeUnlockTransaction* ptr)
    {
        this._ptr = ptr;
    }

    ~UnlockTransactionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeUnlockTransaction* native = this._ptr;
        if (native != null)
        {
            // Destroy precedes Delete because it still reads the block.
            NativeMethods.DestroyUnlockTransactionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeUnlockTransaction* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyUnlockTransactionRef(native);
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
        // KeepAlive keeps this object alive until the end of Dispose, so the finalizer cannot run
        // while the release is still in progress.
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
}

namespace ralveria
{
    internal class UnlockTransactionCppProxy : UnlockTransaction, IDisposable
    {
        private readonly UnlockTransactionHandle _cppRefHandle;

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
