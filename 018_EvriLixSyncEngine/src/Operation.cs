/*
 * Base class for one unit of sync work that runs once, publishes its status, display name and data
 * as observables, and turns what a subclass's StartImpl does into an OperationResult. The factory
 * calls Initialize with the input, a per-operation log sink and a lifetime scope before Start is
 * used. Start links the caller's token with the operation's own cancellation source and runs
 * _StartInternal. That method moves the status through Started and InProgress, runs StartImpl, and
 * maps cancellation, aborts and other exceptions to results. Subclasses report their outcome by
 * assigning OperationResult, and Dispose releases the cancellation source and the operation scope.
 */
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.SyncEngine;

internal abstract class Operation<TInput> : StartableOperation where TInput : OperationInput
{
    private readonly BehaviorSubject<OperationStatus> _statusSubject = new(OperationStatus.NotStarted);
    private DateTimeOffset? _endTime;
    private readonly Lazy<string> _operationName;
    private DateTimeOffset _startTime = DateTimeOffset.Now;
    private readonly BehaviorSubject<object?> _operationData = new(null);
    private readonly CancellationTokenSource _cts = new();
    private TInput _input = default!;
    private OperationLogSink _logSink = null!;
    private ILifetimeScope? _operationScope;
    private bool _disposed;

    public override Guid OperationId { get; } = Guid.NewGuid();

    protected Operation(ILogger logger)
    {
        _logger = logger;
        // The name is computed once, on first use. For example, a type named HydrateOperation
        // yields "Hydrate", while a type without the suffix keeps its full name.
        _operationName = new(() =>
        {
            var name = GetType().Name;
            return name.EndsWith("Operation", StringComparison.Ordinal)
                ? name[..^"Operation".Length]
                : name;
        });
        // The display name reads "---" until Input is set, which replaces it with the input's
        // ToString.
        _displayName = new("---");
    }

    internal ILifetimeScope OperationScope { set => _operationScope = value; }

    public TInput Input
    {
        get => _input;
        [MemberNotNull(nameof(_input))]
        set
        {
            _input = value;
            _displayName.OnNext(_input.ToString());
        }
    }

    internal override void Initialize(OperationInput input, OperationLogSink logSink, ILifetimeScope scope)
    {
        // The cast throws if the factory passes an input of another concrete type than this
        // operation expects.
        Input = (TInput) input;
        _logSink = logSink;
        _operationScope = scope;
    }

    public override Guid? ParentOperationId => Input.ParentOperationId;
    public override Observable<OperationStatus> Status => _statusSubject.AsObservable();
    public override OperationStatus CurrentStatus => _statusSubject.Value;
    public override string OperationName => _operationName.Value;
    protected readonly ILogger _logger;
    protected readonly BehaviorSubject<string> _displayName;
    public override Observable<string> DisplayName => _displayName.AsObservable();
    public override string CurrentDisplayName => _displayName.Value;
    public override DateTimeOffset StartTime => _startTime;
    public override DateTimeOffset? EndTime => _endTime;
    /// <summary>
    /// Before Initialize the sink is null, so subscribers get an empty stream instead of an
    /// exception.
    /// </summary>
    public override Observable<string> Logs => _logSink?.Logs ?? Observable.Empty<string>();
    public override Observable<object?> OperationData => _operationData.AsObservable();
    public override object OperationInput => Input!;

    protected OperationResult OperationResult { get; set; } = default!;

    /// <summary>
    /// A subclass overrides this to report a file id found while working. It replaces
    /// DiscoveredFileId only on abort and exception results.
    /// </summary>
    protected virtual FileId? MeasuredFileId => null;

    public override async Task<OperationResult> Start(CancellationToken ct)
    {
        using var opScope = _logger.BeginScope(new Dictionary<string, object>
        {
            ["operation-id"] = OperationId,
        });

        // Either the caller's token or Cancel() on this operation can cancel the run. The linked
        // source is disposed when Start returns.
        using var linkedCt = CancellationTokenSource.CreateLinkedTokenSource(ct, _cts.Token);
        return await _StartInternal(linkedCt.Token).ConfigureAwait(false);
    }

    private OperationResult WithMeasuredFileId(OperationResult result) =>
        result with { DiscoveredFileId = MeasuredFileId ?? result.DiscoveredFileId };

    /// <summary>
    /// Success and any unlisted outcome map to Completed, and RetryLater shows as Paused.
    /// </summary>
    private static OperationStatus StatusFor(OperationOutcome outcome) => outcome switch
    {
        OperationOutcome.Abort => OperationStatus.Aborted,
        OperationOutcome.RetryLater => OperationStatus.Paused,
        OperationOutcome.Failed => OperationStatus.Failed,
        OperationOutcome.NoOp => OperationStatus.Skipped,
        _ => OperationStatus.Completed,
    };

    private void LogOutcome(OperationResult result)
    {
        switch (result.Outcome)
        {
            // Non-terminal failures, including those with a null FailureKind, log at Error.
            // Terminal failures fall through to Warning together with RetryLater. Success and NoOp
            // are not logged here.
            case OperationOutcome.Failed when result.FailureKind != FailureKind.Terminal:
                _logger.LogError(result.Exception, "[OPERATION] Failed `{Name}`: {Reason}, FileId=`{FileId}`",
                    OperationName, result.Reason, Input.FileId);
                break;
            case OperationOutcome.Failed:
            case OperationOutcome.RetryLater:
                _logger.LogWarning(result.Exception, "[OPERATION] {Outcome} `{Name}`: {Reason}, FileId=`{FileId}`",
                    result.Outcome, OperationName, result.Reason, Input.FileId);
                break;
            case OperationOutcome.Abort:
                _logger.LogDebug(result.Exception, "[OPERATION] Aborted `{Name}`: {Reason}, FileId=`{FileId}`",
                    OperationName, result.Reason, Input.FileId);
                break;
        }
    }

    protected void UpdateDisplayName(string name) => _displayName.OnNext(name);

    protected void SetOperationData(object data) => _operationData.OnNext(data);

    /// <summary>
    /// Cancelled is pushed at once. If the run then stops through the token, _StartInternal pushes
    /// Cancelled again.
    /// </summary>
    public override void Cancel()
    {
        _cts.Cancel();
        _statusSubject.OnNext(OperationStatus.Cancelled);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Only managed resources are released, so a call with disposing false does nothing.
        if (!disposing) return;
        _cts.Dispose();
        _operationScope?.Dispose();
    }

    public sealed override void Dispose()
    {
        // Repeated Dispose calls return here without touching the source or scope again.
        if (_disposed)
            return;
        _disposed = true;
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private async Task<OperationResult> _StartInternal(CancellationToken runCt)
    {
        _statusSubject.OnNext(OperationStatus.Started);

        OperationResult result;
        try
        {
            _logger.LogTrace("[OPERATION] Started `{Name}` {Input}", OperationName, Input);
            // The start time is reset here, so StartTime reflects the run and not the construction
            // of the object.
            _startTime = DateTimeOffset.Now;
            _statusSubject.OnNext(OperationStatus.InProgress);
            _operationData.OnNext(Input);

            // The result is seeded as success, so a StartImpl that never assigns OperationResult
            // ends as Success.
            OperationResult = OperationResult.Success("success");
            await StartImpl(runCt).ConfigureAwait(false);
            result = OperationResult;
        }
        catch (Exception ex) when (ex.IsCancellationException(runCt))
        {
            _endTime = DateTimeOffset.Now;
            _statusSubject.OnNext(OperationStatus.Cancelled);
            _logger.LogDebug("[OPERATION] Cancelled `{Name}`", OperationName);
            return OperationResult.NoOp("cancelled");
        }
        catch (OperationAbortedException ex)
        {
            result = WithMeasuredFileId(OperationResult.Abort(ex.Message));
        }
        catch (Exception ex)
        {
            result = WithMeasuredFileId(ErrorPolicy.Resolve(ex));
        }

        _endTime = DateTimeOffset.Now;
        // The end time is set before the final status is pushed, so an observer reacting to that
        // status can read EndTime.
        _statusSubject.OnNext(StatusFor(result.Outcome));
        LogOutcome(result);
        _logger.LogTrace("[OPERATION] Finished `{Name}` result={Result}", OperationName, result);
        return result;
    }

    protected abstract ValueTask StartImpl(CancellationToken ct);
}
