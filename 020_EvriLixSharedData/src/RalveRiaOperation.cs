/*
 * Pairs a deferred async operation, which runs only when invoked, with an R3 progress observable.
 * The non-generic class returns no result.
 */
using R3;

namespace EvriLix.Shared.Data;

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
