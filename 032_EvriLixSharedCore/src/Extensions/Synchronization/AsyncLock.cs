using System;
using System.Threading;

namespace EvriLix.Shared.Core.Extensions.Synchronization;

/// <summary>
/// A held <see cref="SemaphoreSlim"/>; the first Dispose releases it, later ones do nothing.
/// </summary>
public sealed class AsyncLock : IDisposable
{
    private SemaphoreSlim? _semaphore;

    internal AsyncLock(SemaphoreSlim semaphore)
    {
        _semaphore = semaphore;
    }

    public void Dispose()
    {
        Interlocked.Exchange(ref _semaphore, null)?.Release();
    }
}
