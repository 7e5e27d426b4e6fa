/*
 * Pairs an asynchronous operation, with or without a result, with an R3 observable that reports
 * its progress as a double.
 */
using R3;

namespace EvriLix.Shared.Data.Models.V4;

public class RalveRiaOperation<TResult>
{
    public required Func<Task<TResult>> Operation { get; init; }
    public required Observable<double> Progress { get; init; }
}

public class RalveRiaOperation
{
    public required Func<Task> Operation { get; init; }
    public required Observable<double> Progress { get; init; }
}
