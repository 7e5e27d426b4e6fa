using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Shared.Core.Extensions.Synchronization;

public static class SemaphoreSlimExtensions
{
    /// <summary>
    /// Waits for the semaphore; disposing the returned lock releases it: <c>using (await semaphore.LockAsync())</c>.
    /// </summary>
    public static async Task<AsyncLock> LockAsync(this SemaphoreSlim semaphore, CancellationToken cancellationToken = default)
    {
        await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new AsyncLock(semaphore);
    }
}
