/*
 * A job identified by a Guid that exposes itself as an observable of TJob.
 */
using R3;

namespace EvriLix.Shared.Contracts.JobsModule;

public interface IJob<TJob>
{
    public Guid Id { get; }

    Observable<TJob> AsObservable();
}
