/*
 * Links a native unlock transaction to .NET. DropLinkUnlockTransaction declares a result task,
 * cancel and progress hooks, and converts a native pointer to a managed object, or to null when
 * the pointer's first word is zero. NativeObjectHandle owns a native object pointer and releases
 * it through Module1.urf and delete. The proxy holds such a handle and disposes it with itself.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
namespace ralveria
{
public abstract class DropLinkUnlockTransaction
{
    public abstract global::System.Threading.Tasks.Task<Result<DropLinkUnlockResult>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
    internal static unsafe DropLinkUnlockTransaction FromCppOpt(StdLib.CppDropLinkUnlockTransaction* cpp)
    {
        uint hasValue;
        // The presence test reads the first 8 bytes at cpp, so cpp itself must point to readable
        // memory. A non-zero word goes to Module1.uqa and zero yields null. FromCpp returns the
        // same null.
        if (*(long*)cpp != 0L)
        {
            hasValue = 1U;
        }
        else
        {
            hasValue = 0U;
        }
        return (byte)hasValue != 0 ? Module1.uqa(cpp) : null;
    }
    internal static unsafe DropLinkUnlockTransaction FromCpp(StdLib.CppDropLinkUnlockTransaction* cpp)
    {
        return DropLinkUnlockTransaction.FromCppOpt(cpp);
    }
}
}
internal class NativeObjectHandle : global::System.IDisposable
{
    private unsafe Djinni.pi.NativeObject* _ptr;
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Both paths run the same Module1.urf and size-32 delete. Only DestroyNative clears _ptr
        // afterwards, so a second Dispose(true) finds null and does nothing.
        if (disposing)
        {
            this.DestroyNative();
            return;
        }
        this.FinalizeNative();
    }
    private unsafe void DestroyNative()
    {
        Djinni.pi.NativeObject* ptr;
        if ((ptr = this._ptr) != null)
        {
            Module1.urf(ptr);
            Module1.delete((void*)ptr, 32UL);
        }
        this._ptr = null;
    }
    private unsafe void FinalizeNative()
    {
        Djinni.pi.NativeObject* ptr;
        if ((ptr = this._ptr) != null)
        {
            Module1.urf(ptr);
            Module1.delete((void*)ptr, 32UL);
        }
        GC.KeepAlive(this);
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
    public unsafe NativeObjectHandle(Djinni.pi.NativeObject* ptr)
    {
        this._ptr = ptr;
    }
}
namespace ralveria
{
internal partial class DropLinkUnlockTransactionCppProxy : DropLinkUnlockTransaction, IDisposable
{
    private readonly NativeObjectHandle _cppRefHandle;
    public void NoOp()
    {
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // The native handle is released only on an explicit dispose; when disposing is false it is
        // left untouched.
        if (disposing)
        {
            this._cppRefHandle.Dispose();
        }
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
}
}
