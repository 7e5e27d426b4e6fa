/*
 * Publishes FileAggregationResult values to subscribers through a single R3 observable.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IFileAggregationResultSource
{
    Observable<FileAggregationResult> FileAggregationResultObservable { get; }
}
