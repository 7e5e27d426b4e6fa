/*
 * Defines a named single-slot semaphore type, allowing one holder at a time.
 */
using System.Threading;

namespace EvriLix.Shared;

public sealed class TreeUpdateSynchronizer() : SemaphoreSlim(1, 1);
