/*
 * Describes a job with a Guid identity that can be observed as a stream of TJob values.
 */
using R3;

namespace EvriLix.Shared.Contracts;

public interface IJob<TJob>
{
    Guid Id { get; }

    Observable<TJob> AsObservable();
}
