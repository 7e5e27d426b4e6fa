namespace EvriLix.Shared.Data;

/// <summary>
/// Values run from 0 in declaration order; ParallelNoWait is the default.
/// </summary>
public enum PublishStrategy
{
  ParallelNoWait,
  ParallelWhenAll,
  AsyncNoWait,
  AsyncWhenAll,

  // The same strategies under the names that other versions' callers read.
  Async = AsyncWhenAll, AsyncContinueOnException = AsyncWhenAll
}
