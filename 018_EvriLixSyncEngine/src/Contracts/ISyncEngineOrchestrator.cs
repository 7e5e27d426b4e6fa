/*
 * Contract for requesting typed operations, optionally under a parent operation id, awaiting
 * idleness, reading active work and imminent retries, observing pause requests, and cancelling or
 * resetting in-flight operation cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using R3;
using EvriLix.SyncEngine.Core.Operations;
using EvriLix.SyncEngine.Core.RunState;

namespace EvriLix.SyncEngine.Contracts;

internal interface ISyncEngineOrchestrator
{
    void Init();
    void StartAcceptingEvents();
    void RequestSpecificOperation<TInput>(TInput input, Guid? parentOperationId = null) where TInput : OperationInput;
    Task WaitForIdleAsync(CancellationToken ct);
    int   ActiveCount  { get; }
    bool  HasImminentRetries(TimeSpan threshold);
    Observable<PauseReason> PauseRequested { get; }
    void CancelInFlightOperations();
    void ResetOperationCancellation();
}
