/*
 * Base lifecycle for sync operations. The factory assigns Input, the log sink and the child scope
 * before Start is called. Start links the caller's token with the operation's own cancellation
 * source, and RunAsync moves the status from Queued to Running. It ends in Finalized, Fatal,
 * Cancelled or Failed and returns an OperationResult. Subclasses implement StartImpl and may
 * overwrite OperationResult, the display name and the operation data while running. Dispose
 * releases the cancellation source and the child scope.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Autofac;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Core.Extensions.Exceptions;
using EvriLix.Shared.Data;
using EvriLix.SyncEngine.Models;
using R3;

namespace EvriLix.SyncEngine.Core.Operations;

internal abstract class Operation<TInput> :
    StartableOperation,
    IDisposable where TInput : OperationInput
{
    /// <summary>
    /// Computed once from the runtime type name with a trailing "Operation" removed, e.g.
    /// HydrateOperation becomes "Hydrate"; a name without that suffix is kept whole.
    /// </summary>
    private readonly Lazy<string> _operationName;
    /// <summary>
    /// A BehaviorSubject, so each new subscriber first receives the current status, starting at
    /// Defined.
    /// </summary>
    private readonly BehaviorSubject<OperationStatus> _statusSubject = new(OperationStatus.Defined);
    /// <summary>
    /// Cancelled by Cancel(); linked into the run token by Start so either source stops the work.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    private DateTimeOffset? _endTime;
    /// <summary>
    /// Holds the construction time until RunAsync overwrites it when the run actually begins.
    /// </summary>
    private DateTimeOffset _startTime = DateTimeOffset.Now;
    private TInput _input;
    private OperationLogSink? _logSink;
    private ILifetimeScope? _operationScope;

    protected readonly ILogger _logger;
    protected readonly BehaviorSubject<string> _displayName;
    private readonly BehaviorSubject<object?> _operationData = new(null);

    public override Guid OperationId { get; } = Guid.NewGuid();

    protected Operation(ILogger logger)
    {
        _logger = logger;
        _operationName = new Lazy<string>(() =>
        {
            string name = GetType().Name;

            const string suffix = "Operation";
            return name.EndsWith(suffix, StringComparison.Ordinal)
                ? name[..^suffix.Length]
                : name;
        });
        // "---" is shown until Input is assigned and replaces it with the input's ToString.
        _displayName = new BehaviorSubject<string>("---");
    }

    /// <summary>
    /// Write-only hooks the factory uses right after resolving the operation; Logs falls back to an
    /// empty stream when no sink is set.
    /// </summary>
    internal OperationLogSink LogSink { set => _logSink = value; }

    internal ILifetimeScope OperationScope { set => _operationScope = value; }

    public TInput Input
    {
        get => _input;
        [MemberNotNull(nameof(_input))]
        set
        {
            _input = value;
            // For the base OperationInput, ToString yields the FileId, or "---" when FileId is
            // null.
            _displayName.OnNext(_input.ToString()!);
        }
    }

    public override Guid? ParentOperationId => Input.ParentOperationId;

    public override Observable<OperationStatus> Status => _statusSubject.AsObservable();
    public override OperationStatus CurrentStatus => _statusSubject.Value;
    public override string OperationName => _operationName.Value;
    public override Observable<string> DisplayName => _displayName.AsObservable();
    public override string CurrentDisplayName => _displayName.Value;
    public override DateTimeOffset StartTime => _startTime;
    public override DateTimeOffset? EndTime => _endTime;
    public override Observable<string> Logs => _logSink?.Logs ?? Observable.Empty<string>();
    public override Observable<object?> OperationData => _operationData.AsObservable();
    public override object OperationInput => Input;

    /// <summary>
    /// RunAsync presets this to success before StartImpl; a subclass sets Abort to end in Fatal, or
    /// any other result to end in Finalized.
    /// </summary>
    protected OperationResult OperationResult { get; set; }

    public override async Task<OperationResult> Start(CancellationToken ct)
    {
        // The linked source fires when either the caller's token or Cancel() fires, and is
        // disposed after the run returns.
        using var linkedCt = CancellationTokenSource.CreateLinkedTokenSource(ct, _cts.Token);
        return await RunAsync(linkedCt.Token).ConfigureAwait(false);
    }

    protected void UpdateDisplayName(string name) => _displayName.OnNext(name);
    protected void SetOperationData(object? data) => _operationData.OnNext(data);

    public override void Cancel()
    {
        _cts.Cancel();
        // Cancelled is published at once; if StartImpl then surfaces a cancellation exception,
        // RunAsync may publish Cancelled again.
        _statusSubject.OnNext(OperationStatus.Cancelled);
    }

    protected abstract ValueTask StartImpl(CancellationToken ct);

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            _cts.Dispose();
            // The child scope created by the factory for this operation is owned here and ended
            // with it.
            _operationScope?.Dispose();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Executes the operation lifecycle: status reporting and error handling.
    /// </summary>
    /// <param name="runCt">The cancellation token to respect during execution.</param>
    private async Task<OperationResult> RunAsync(CancellationToken runCt)
    {
        // Queued is published before any work, then Running once the start time is taken.
        _statusSubject.OnNext(OperationStatus.Queued);

        OperationResult operationResult;

        try
        {
            _logger.LogTrace("[OPERATION] Started `{Name}` {Input}", OperationName, Input);

            _startTime = DateTimeOffset.Now;
            _statusSubject.OnNext(OperationStatus.Running);
            // The operation data stream starts out carrying the input until a subclass replaces it
            // via SetOperationData.
            _operationData.OnNext(Input);

            OperationResult = OperationResult.Success("success");

            await StartImpl(runCt).ConfigureAwait(false);

            operationResult = OperationResult;
            _endTime = DateTimeOffset.Now;
            // Only an Abort outcome maps to Fatal; every other outcome, including NoOp, finishes
            // as Finalized.
            _statusSubject.OnNext(operationResult.Outcome == OperationOutcome.Abort ? OperationStatus.Fatal : OperationStatus.Finalized);
        }
        catch (Exception e) when (ExceptionHelper.IsCancellationException(e, runCt))
        {
            _endTime = DateTimeOffset.Now;
            _statusSubject.OnNext(OperationStatus.Cancelled);
            _logger.LogDebug("[OPERATION] Cancelled `{Name}`, {OperationId}", OperationName, OperationId);

            operationResult = OperationResult.NoOp("cancelled");
        }
        catch (Exception e)
        {
            _statusSubject.OnNext(OperationStatus.Failed);
            _logger.LogError(e, "[OPERATION] Failed `{Name}`, {OperationId}, FileId=`{FileId}`",
                OperationName, OperationId, Input.FileId);

            // Any other exception becomes a Failed result carrying its message, so callers of
            // Start receive a result and do not see the exception.
            operationResult = OperationResult.Failed(e.Message);
        }

        _logger.LogTrace("[OPERATION] Finished `{Name}` result={Result}", OperationName, operationResult);
        return operationResult;
    }
}
