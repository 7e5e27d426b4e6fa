using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.JobsModule;

/// <summary>
/// When we detect changes in FS, we want to perform some actions available for the Synced Folder API
/// But before performing any of this, we first want to make sure there is nothing in the App that has not finished (e.g. is in progress)
/// This is where Amendment Service comes into play. When it receives a new change, it checks if
/// any of the jobs in progress conflict with it. It comes up with a set of amendments, which then are passed to the Job Runner.
/// </summary>
internal sealed class RequestAmendmentService : IRequestAmendmentService, IDisposable
{
    private readonly CompositeDisposable _subscriptions;

    private readonly Subject<FileOperationRequest[]> _operationRequestsSubject = new();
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

        // Three sources feed the same subject. Each is processed one batch at a time, but the
        // three subscriptions are separate, so batches from different sources can overlap.
        _subscriptions = new CompositeDisposable
        {
            aggregationSource.FileAggregationResultObservable
                .Where(f => f.AnyAggregatedFiles())
                .Select(f => f.AggregatedFileChanges)
                // Ensure requests are processed one by one
                .SelectAwait(ProcessRequest, AwaitOperation.Sequential)
                .SubscribeHandled(exceptionHandler),

            reconcilerSource.ReconciliationResultObservable
                .SelectAwait(ProcessRequest, AwaitOperation.Sequential)
                .SubscribeHandled(exceptionHandler),

            retryRequestSource.FileOperationRequestsObservable
                .SelectAwait(ProcessRequest, AwaitOperation.Sequential)
                .SubscribeHandled(exceptionHandler),
        };
    }

    public Observable<FileOperationRequest[]> FileOperationRequestsObservable
        => _operationRequestsSubject.AsObservable();

    private async ValueTask ProcessRequest(FileOperationRequest[] requests, CancellationToken ct)
    {
        var requestsToExecute = new List<FileOperationRequest>();

        foreach (var request in requests)
        {
            try
            {
                // here some of the requests may be amend efffectively,
                // canceling jobs in progress for instance
                var amendmentResult = await _amendmentHandlers.Single(h => h.DoesHandle(request))
                    .Handle(request, requests);

                if (amendmentResult.ImmediateRun.Any())
                {
                    requestsToExecute.AddRange(amendmentResult.ImmediateRun);
                }

                if (amendmentResult.PostponedRun.Any())
                {
                    foreach (var postponed in amendmentResult.PostponedRun)
                    {
                        // Only completion or error of the job's observable matters; IgnoreElements
                        // drops its values. On either outcome the postponed request is published
                        // alone, outside this batch.
                        postponed.job
                            .AsObservable()
                            .IgnoreElements()
                            .Subscribe(_ => { }, _ =>
                            {
                                _operationRequestsSubject.OnNext([postponed.req]);
                            });
                    }
                }
            }
            catch (Exception e)
            {
                _exceptionHandler.HandleAsError(e,
                    $"Failed to process {request.OperationType} request for {_pathHashConverter.GetHashedPath(request.FilePath)}");
            }
        }


        // Published even when empty, so subscribers can get a zero-length array.
        _operationRequestsSubject.OnNext(requestsToExecute.ToArray());
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
