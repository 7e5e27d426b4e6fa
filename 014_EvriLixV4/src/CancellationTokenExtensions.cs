using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.V4;

internal static class CancellationTokenExtensions
{
    /// <summary>
    /// Completes (without throwing) once the token is cancelled; never, for a token that cannot be cancelled.
    /// </summary>
    public static Task WaitForCancellationAsync(this CancellationToken cancellationToken)
    {
        var completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        cancellationToken.Register(() => completion.TrySetResult());
        return completion.Task;
    }
}
