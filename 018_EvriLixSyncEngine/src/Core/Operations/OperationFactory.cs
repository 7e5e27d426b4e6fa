/*
 * Turns an input record into a ready-to-run operation. It picks the concrete operation by the
 * input's runtime type and resolves it in its own Autofac child lifetime scope. In that scope
 * every ILogger<T> is wrapped by a decorator that also feeds a per-operation log sink. The factory
 * then assigns the input, the sink and the scope to the operation, which owns the scope from then
 * on.
 */
using Autofac;
using EvriLix.SyncEngine.Contracts;
using EvriLix.SyncEngine.Models;
using EvriLix.SyncEngine.Operations;
using EvriLix.SyncEngine.Operations.Local;
using EvriLix.SyncEngine.Operations.Local.Callbacks;
using EvriLix.SyncEngine.Operations.Remote;

namespace EvriLix.SyncEngine.Core.Operations;

internal class OperationFactory : IOperationFactory
{
    private readonly ILifetimeScope _lifetimeScope;

    public OperationFactory(ILifetimeScope lifetimeScope)
    {
        _lifetimeScope = lifetimeScope;
    }

    /// <summary>
    /// The first matching arm wins; an input type with no arm here throws
    /// ArgumentOutOfRangeException, so each new input record needs its own line.
    /// </summary>
    public StartableOperation CreateOperation<TInput>(TInput input) where TInput : OperationInput =>
        input switch
        {
            // --- Local operations ---
            HydrateInput i => ResolveAndAssign<HydrateOperation, HydrateInput>(i),
            DehydrateInput i => ResolveAndAssign<DehydrateOperation, DehydrateInput>(i),
            RenameLocalInput i => ResolveAndAssign<RenameLocalOperation, RenameLocalInput>(i),
            JournalChangeNotificationInput i => ResolveAndAssign<JournalChangeNotificationOperation, JournalChangeNotificationInput>(i),

            // --- Cloud filter callback operations ---
            RenameCallbackInput i => ResolveAndAssign<RenameCallbackOperation, RenameCallbackInput>(i),
            RenameCompletedCallbackInput i => ResolveAndAssign<RenameCompletedCallbackOperation, RenameCompletedCallbackInput>(i),
            DeleteCallbackInput i => ResolveAndAssign<DeleteCallbackOperation, DeleteCallbackInput>(i),
            DeleteCompletedCallbackInput i => ResolveAndAssign<DeleteCompletedCallbackOperation, DeleteCompletedCallbackInput>(i),
            ValidateDataInput i => ResolveAndAssign<ValidateDataOperation, ValidateDataInput>(i),

            // --- Remote operations ---
            AddNodeInput i => ResolveAndAssign<AddNodeOperation, AddNodeInput>(i),
            DeleteNodeInput i => ResolveAndAssign<DeleteNodeOperation, DeleteNodeInput>(i),
            UpdateNodeInput i => ResolveAndAssign<UpdateNodeOperation, UpdateNodeInput>(i),

            // --- Discovery / lifecycle operations ---
            DirectoryScanInput i => ResolveAndAssign<DirectoryScanOperation, DirectoryScanInput>(i),
            ReconcileFromLocalInput i => ResolveAndAssign<ReconcileFromLocalOperation, ReconcileFromLocalInput>(i),
            ReconcileFromRemoteInput i => ResolveAndAssign<ReconcileFromRemoteOperation, ReconcileFromRemoteInput>(i),

            _ => throw new ArgumentOutOfRangeException(nameof(input))
        };

    private StartableOperation ResolveAndAssign<TOperation, TInput>(TInput input)
        where TOperation : Operation<TInput> where TInput : OperationInput
    {
        // One sink per operation, shared by every decorated logger in its scope and exposed
        // through the operation's Logs.
        var logSink = new OperationLogSink();

        // The inner logger is resolved from the parent scope so the decorator wraps the plain
        // registration rather than the decorator registered in this child scope.
        var parentScope = _lifetimeScope;
        var childScope = _lifetimeScope.BeginLifetimeScope(builder =>
        {
            builder.RegisterGeneric(typeof(OperationLogDecorator<>))
                .As(typeof(Microsoft.Extensions.Logging.ILogger<>))
                .WithParameter((pi, _) => pi.Name == "inner",
                    (pi, _) => parentScope.Resolve(pi.ParameterType))
                .WithParameter(new TypedParameter(typeof(OperationLogSink), logSink))
                .InstancePerLifetimeScope();
        });

        // Resolving from the child scope means the operation's own dependencies also receive
        // decorated loggers.
        var operation = childScope.Resolve<TOperation>();
        operation.Input = input;
        operation.LogSink = logSink;
        // The operation takes ownership of childScope and disposes it in Dispose.
        operation.OperationScope = childScope;
        return operation;
    }
}
