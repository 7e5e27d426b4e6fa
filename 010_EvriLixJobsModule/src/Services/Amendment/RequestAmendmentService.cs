/*
 * Merges file requests from aggregation, reconciliation and retry sources, asks exactly one
 * amendment handler to amend each request, and republishes the outcome on
 * FileOperationRequestsObservable. Requests a handler allows to run are gathered per batch and
 * emitted together; requests it postpones are emitted later, one at a time, when the job they wait
 * on completes. An error for one request is logged and does not stop the rest of its batch.
 */
using EvriLix.JobsModule.Contracts;
using EvriLix.JobsModule.Models;
using EvriLix.JobsModule.Models.Jobs;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using R3;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.JobsModule.Services.Amendment;

internal sealed class RequestAmendmentService : IRequestAmendmentService, IDisposable
{
    private readonly Subject<FileOperationRequest[]> _operationRequestsSubject = new();
    private readonly CompositeDisposable _subscriptions;
    private readonly IEnumerable<IAmendmentHandler> _amendmentHandlers;
    private readonly IPathHashConverter _pathHashConverter;
    private readonly IExceptionHandler<RequestAmendmentService> _exceptionHandler;

    public RequestAmendmentService(
        IFileOperationRetryRequestSource retryRequestSource,
        IReconciliationResultSource reconcilerSource,
        IFileAggregationResultSource aggregationSource,
        IEnumerable<IAmendmentHandler> amendmentHandlers,
        IPathHashConverter pathHashConverter,
        IExceptionHandler<RequestAmendmentService> exceptionHandler)
    {
        _amendmentHandlers = amendmentHandlers;
        _pathHashConverter = pathHashConverter;
        _exceptionHandler = exceptionHandler;

        // Aggregation results with no aggregated files are dropped before processing; the other
        // two sources are processed as they arrive.
        _subscriptions =
        [
            aggregationSource.FileAggregationResultObservable
                .Where(f => f.AnyAggregatedFiles())
                .Select(f => f.AggregatedFileChanges)
                .SelectAwait(ProcessRequest)
                .SubscribeHandled(exceptionHandler),

            reconcilerSource.ReconciliationResultObservable
                .SelectAwait(ProcessRequest)
                .SubscribeHandled(exceptionHandler),

            retryRequestSource.FileOperationRequestsObservable
                .SelectAwait(ProcessRequest)
                .SubscribeHandled(exceptionHandler)
        ];
    }

    public Observable<FileOperationRequest[]> FileOperationRequestsObservable =>
        _operationRequestsSubject.AsObservable();

    private async ValueTask ProcessRequest(FileOperationRequest[] requests, CancellationToken ct)
    {
        var requestsToExecute = new List<FileOperationRequest>();

        foreach (var request in requests)
        {
            try
            {
                // Single throws when no handler or more than one handler claims the request, which
                // the catch below logs, dropping that request. The handler also gets the whole
                // batch so it can weigh related requests.
                var handler = _amendmentHandlers.Single(h => h.DoesHandle(request));
                var result = await handler.Handle(request, requests);

                if (result.ImmediateRun.Any())
                {
                    requestsToExecute.AddRange(result.ImmediateRun);
                }

                if (result.PostponedRun.Any())
                {
                    foreach (var postponed in result.PostponedRun)
                    {
                        // Items are ignored and the second callback runs when the job's stream
                        // completes, so the postponed request is emitted alone once the job
                        // finishes, which Job signals in FinishWithStatus.
                        postponed.Item1.AsObservable()
                            .IgnoreElements()
                            .Subscribe(_ => { }, _ =>
                            {
                                _operationRequestsSubject.OnNext([postponed.Item2]);
                            });
                    }
                }
            }
            catch (Exception exception)
            {
                // Only a hashed form of the path goes into the log message.
                _exceptionHandler.HandleAsError(exception, $"Failed to process {request.OperationType} request for {_pathHashConverter.GetHashedPath(request.FilePath)}");
            }
        }

        // Emitted even when empty, so each processed batch yields one array, in the order its
        // requests were handled.
        _operationRequestsSubject.OnNext(requestsToExecute.ToArray());
    }

    public void Dispose() => _subscriptions.Dispose();
}
