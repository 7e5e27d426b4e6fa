/*
 * Wraps a native promise pointer in a disposable handle and turns that handle into an Action over
 * a Task of bytes. PromiseHandle owns the pointer, and disposing it runs DeletePromise.
 * PromiseCallback holds a handle and forwards each task it receives to that handle through
 * op_FunctionCall.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.CompilerServices;
namespace Djinni
{
public partial class PromiseHandle : global::System.IDisposable
{
    public unsafe NativePromise* promise;
    private void ReleasePromise()
    {
        this.DeletePromise();
    }
    private unsafe void DeletePromise()
    {
        NativePromise* ptr;
        // Nulling the field after Module1.vbh and the size-32 delete makes a repeated Dispose skip
        // the block. GC.KeepAlive keeps this object reachable until the native calls have
        // returned.
        if ((ptr = this.promise) != null)
        {
            Module1.vbh((Djinni.detail.DetailSlot32Part33*)ptr);
            Module1.delete((void*)ptr, 32UL);
            this.promise = null;
        }
        GC.KeepAlive(this);
    }
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        this.DeletePromise();
    }
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
        GC.KeepAlive(this);
    }
    public unsafe PromiseHandle(NativePromise* _promise)
    {
        this.promise = _promise;
    }
}
public class PromiseCallback
{
    private PromiseHandle lambda;
    public void Invoke(Task<byte[]> task)
    {
        this.lambda.op_FunctionCall(task);
        GC.KeepAlive(this);
    }
    public Action<Task<byte[]>> GetAction()
    {
        // The delegate is bound to this instance, so the callback and its handle stay alive as
        // long as the Action does.
        return new Action<Task<byte[]>>(this.Invoke);
    }
    public PromiseCallback(PromiseHandle _lambda)
    {
        this.lambda = _lambda;
    }
}
}
