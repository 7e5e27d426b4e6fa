/*
 * Same values as DecisionOutcome plus Failed, describing an operation's end result.
 */
namespace EvriLix.SyncEngine.Core.Operations;

internal enum OperationOutcome
{
    Success,
    NoOp,
    Abort,
    RetryLater,
    Failed,
}
