/*
 * Result of a sync decision; RetryLater defers the work rather than aborting it.
 */
namespace EvriLix.SyncEngine.Core.Decision;

internal enum DecisionOutcome
{
    Success,
    NoOp,
    Abort,
    RetryLater,
}
