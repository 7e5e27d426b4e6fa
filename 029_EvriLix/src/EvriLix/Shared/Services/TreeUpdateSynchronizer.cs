/*
 * A semaphore with one slot, so only one holder enters at a time.
 */
namespace EvriLix.Shared.Services;

public sealed class TreeUpdateSynchronizer() : SemaphoreSlim(1, 1);
