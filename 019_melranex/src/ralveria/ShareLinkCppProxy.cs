/*
 * Binds one native share-link block to a managed object. ShareLinkHandle keeps the pointer and
 * frees it from Dispose or from its finalizer. In both cases it calls DestroyShareLinkRef and then
 * Delete. ShareLinkCppProxy is the ShareLink seen by the rest of the program, and its Dispose
 * reaches the handle only on the explicit path.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class ShareLinkHandle : IDisposable
{
    private unsafe Djinni.pi.NativeShareLink* _ptr;

    public unsafe ShareLinkHandle(Djinni.pi.NativeShareLink* ptr)
    {
        this._ptr = ptr;
    }

    ~ShareLinkHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeShareLink* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyShareLinkRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeShareLink* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroyShareLinkRef(native);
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
        // After an explicit release, SuppressFinalize stops the finalizer from destroying the same
        // block again. KeepAlive keeps this object reachable until the release call has returned,
        // so the finalizer cannot start while the release is still running.
        System.GC.SuppressFinalize(this);
        System.GC.KeepAlive(this);
    }
}

namespace ralveria
{
    internal class ShareLinkCppProxy : ShareLink, IDisposable
    {
        private readonly ShareLinkHandle _cppRefHandle;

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
