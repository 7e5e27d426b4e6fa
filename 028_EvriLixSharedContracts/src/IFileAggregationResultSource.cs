/*
 * Publishes file aggregation results as an observable stream.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;
public interface IFileAggregationResultSource
{
    Observable<FileAggregationResult> FileAggregationResultObservable { get; }
}
