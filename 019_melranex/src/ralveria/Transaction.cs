using System;
using System.Threading.Tasks;

namespace ralveria
{
/// <summary>
/// A running operation of the core that reports progress (from 0 to 1) until its result arrives.
/// </summary>
public abstract class Transaction : IDisposable
{
    public abstract Task<Result<object>> Result();
    public abstract void Cancel();
    public abstract void AttachProgressListener(ProgressListener listener);
    public abstract void Dispose();
    /// <summary>
    /// Passes each progress value, then a failed result if the transaction fails, to onProgress until disposed.
    /// </summary>
    public Task<IAsyncDisposable> SubscribeAsync(Action<Result<double>> onProgress)
    {
        var listener = new ForwardingListener(onProgress);
        this.AttachProgressListener(listener);
        _ = this.Result().ContinueWith(t =>
        {
            if (t.IsCompletedSuccessfully && !t.Result.IsSuccessful && !listener.IsDisposed)
            {
                onProgress(Result<double>.FromError(t.Result.GetError()));
            }
        }, TaskScheduler.Default);
        return Task.FromResult<IAsyncDisposable>(listener);
    }
    private sealed class ForwardingListener : ProgressListener, IAsyncDisposable
    {
        private readonly Action<Result<double>> _onProgress;
        public bool IsDisposed { get; private set; }
        public ForwardingListener(Action<Result<double>> onProgress)
        {
            this._onProgress = onProgress;
        }
        public override void OnProgress(double progress)
        {
            if (!this.IsDisposed)
            {
                this._onProgress(Result<double>.FromValue(progress));
            }
        }
        public ValueTask DisposeAsync()
        {
            this.IsDisposed = true;
            return ValueTask.CompletedTask;
        }
    }
}
}
