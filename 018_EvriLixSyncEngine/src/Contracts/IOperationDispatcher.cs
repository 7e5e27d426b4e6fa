using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Models;

namespace EvriLix.SyncEngine.Contracts;

/// <summary>
/// Queue of requested operations drained by a single consumer loop.
/// <see cref="Pause"/>/<see cref="Resume"/> hold the loop off while requests keep queueing.
/// </summary>
internal interface IOperationDispatcher
{
    /// <summary>
    /// Begin draining. <paramref name="processOperation"/> is the consumer-side handler
    /// invoked for each queued request.
    /// </summary>
    void Start(Func<QueuedOperationRequest, Task> processOperation);

    /// <summary>
    /// Queues the request; false when it could not be queued.
    /// </summary>
    bool TryEnqueue(OperationInput input, QueuedOperationRequest request);

    /// <summary>
    /// Puts the dispatcher into the paused state; queued requests accumulate while paused.
    /// </summary>
    void Pause();

    /// <summary>
    /// Releases the pause and wakes the consumer.
    /// </summary>
    void Resume();

    /// <summary>
    /// Discards every waiting request without running it, returning the number discarded.
    /// </summary>
    int ClearQueues();

    /// <summary>
    /// Stops the dispatcher and awaits the consumer.
    /// </summary>
    Task StopAsync();
}
