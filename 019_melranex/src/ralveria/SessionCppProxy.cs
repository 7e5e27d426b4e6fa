/*
 * Ties one native session block to a managed object. SessionHandle owns the raw pointer and
 * releases it in one of two ways: an explicit Dispose runs Release, and the finalizer runs
 * ReleaseFromFinalizer. SessionCppProxy presents the block as a Session, and when it is disposed
 * explicitly it passes the disposal on to its handle. Release clears the pointer afterwards, so a
 * second Dispose sees null and skips both native calls.
 */
using ralveria;
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

internal class SessionHandle : IDisposable
{
    private unsafe Djinni.pi.NativeSession* _ptr;

    public unsafe SessionHandle(Djinni.pi.NativeSession* ptr)
    {
        this._ptr = ptr;
    }

    ~SessionHandle()
    {
        this.Dispose(false);
    }

    private unsafe void Release()
    {
        Djinni.pi.NativeSession* native = this._ptr;
        if (native != null)
        {
            // The destroy call still receives the block, so it must come before Delete frees that
            // memory.
            NativeMethods.DestroySessionRef(native);
            NativeMethods.Delete((void*)native, 32UL);
        }
        this._ptr = null;
    }

    private unsafe void ReleaseFromFinalizer()
    {
        Djinni.pi.NativeSession* native = this._ptr;
        if (native != null)
        {
            NativeMethods.DestroySessionRef(native);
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
    internal class SessionCppProxy : Session, IDisposable
    {
        private readonly SessionHandle _cppRefHandle;

        public void ReservedSlot()
        {
        }

        protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
        {
            // Nothing is freed here when disposing is false; on that path the handle's own
            // finalizer releases the block.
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
