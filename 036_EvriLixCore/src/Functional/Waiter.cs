/*
 * Turns a callback-style completion into an awaitable task. Start creates a waiter whose
 * background task awaits a zero-count semaphore. Complete, Cancel or Fail store the outcome in
 * fields and release it, and the task then returns the stored result or throws the stored
 * exception. Waiter is the result-less form and Waiter<T> carries a value.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Core.Functional
{
    public abstract class WaiterBase<T>
    {
        private SemaphoreSlim _callbackSemaphore;

        private bool _success;
        private System.Exception _exception;
        private T _result;

        protected Task<T> Task { get; }

        internal WaiterBase()
        {
            _callbackSemaphore = new SemaphoreSlim(0, 1);
            _result = default;
            // Started at construction, so the task exists before any callback can fire.
            Task = System.Threading.Tasks.Task.Run(WaitForCallback);
        }

        private async Task<T> WaitForCallback()
        {
            _ = await _callbackSemaphore.WaitAsync(Timeout.Infinite);
            // After waking, the semaphore is disposed and nulled, so a later Release through the
            // null-conditional call does nothing.
            _callbackSemaphore.Dispose();
            _callbackSemaphore = null;

            if (_success)
            {
                return _result;
            }

            // A null exception becomes OperationCanceledException. Thrown from an async method, it
            // leaves the task Canceled rather than Faulted, which is how Cancel surfaces to
            // awaiters.
            throw _exception ?? new OperationCanceledException();
        }

        protected void SetCompleted(T result)
        {
            // The fields are written before Release so the waiting task reads the outcome after it
            // wakes.
            _result = result;
            _exception = null;
            _success = true;

            Release();
        }

        protected void SetError(System.Exception exception)
        {
            _result = default;
            _exception = exception;
            _success = false;

            Release();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Release()
        {
            _ = _callbackSemaphore?.Release();
        }
    }

    public sealed class Waiter : WaiterBase<object>
    {
        public Task Task
            => base.Task;

        private Waiter() { }

        public void Complete()
        {
            SetCompleted(null);
        }

        public void Cancel()
        {
            SetError(new OperationCanceledException());
        }

        public void Fail(System.Exception exception)
        {
            SetError(exception);
        }

        public static Waiter Start()
        {
            return new Waiter();
        }

        public static Waiter<T> Start<T>()
        {
            return Waiter<T>.Start();
        }
    }

    public sealed class Waiter<T> : WaiterBase<T>
    {
        public Task<T> Task
            => base.Task;

        private Waiter() { }

        public void Complete(T result)
        {
            SetCompleted(result);
        }

        public void Cancel()
        {
            SetError(new OperationCanceledException());
        }

        public void Fail(System.Exception exception)
        {
            SetError(exception);
        }

        public static Waiter<T> Start()
        {
            return new Waiter<T>();
        }
    }
}
