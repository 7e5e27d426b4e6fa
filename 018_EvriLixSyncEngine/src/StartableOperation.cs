/*
 * Abstract base for operations that are initialized with an input, a log sink and an Autofac
 * lifetime scope, then started, cancelled and disposed.
 */
using System.Runtime.CompilerServices;
using Autofac;
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

internal abstract class StartableOperation : BaseOperationInfo, IDisposable
{
    public abstract Task<OperationResult> Start(CancellationToken ct);

    public abstract void Cancel();

    public abstract void Dispose();

    internal abstract void Initialize(OperationInput input, OperationLogSink logSink, ILifetimeScope scope);

    /// <summary>
    /// By default an operation does not handle its own retry.
    /// </summary>
    public virtual bool ResolvesItsOwnRetry => false;
}
