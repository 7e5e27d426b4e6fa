/*
 * Builds operations from inputs by choosing the concrete operation type from the input's runtime
 * type and resolving it from a new child Autofac scope. Each child scope replaces ILogger<T> with
 * a decorator. The decorator writes to the parent scope's logger and to a fresh OperationLogSink,
 * so log lines from the operation and its scope-resolved dependencies are also captured for that
 * one operation. The child scope is handed to the operation, whose Dispose releases it.
 */
using Autofac;
using Microsoft.Extensions.Logging;

namespace EvriLix.SyncEngine;

internal class OperationFactory : IOperationFactory
{
    private readonly ILifetimeScope _lifetimeScope;

    public OperationFactory(ILifetimeScope lifetimeScope)
    {
        _lifetimeScope = lifetimeScope;
    }

    /// <summary>
    /// Both reconcile inputs map to one operation type. An input type not listed here throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static Type GetOperationType(OperationInput input) => input switch
    {
        HydrateInput => typeof(HydrateOperation),
        DehydrateInput => typeof(DehydrateOperation),
        RenameLocalInput => typeof(RenameLocalOperation),
        JournalChangeNotificationInput => typeof(JournalChangeNotificationOperation),
        RenameCallbackInput => typeof(RenameCallbackOperation),
        RenameCompletedCallbackInput => typeof(RenameCompletedCallbackOperation),
        DeleteCallbackInput => typeof(DeleteCallbackOperation),
        DeleteCompletedCallbackInput => typeof(DeleteCompletedCallbackOperation),
        ValidateDataInput => typeof(ValidateDataOperation),
        AddNodeInput => typeof(AddNodeOperation),
        EvaluateDeleteRootInput => typeof(EvaluateDeleteRootOperation),
        DeleteNodeInput => typeof(DeleteNodeOperation),
        UpdateNodeInput => typeof(UpdateNodeOperation),
        DirectoryScanInput => typeof(DirectoryScanOperation),
        ReconcileFromLocalInput or ReconcileFromRemoteInput => typeof(ReconcileOperation),
        _ => throw new ArgumentOutOfRangeException(nameof(input)),
    };

    public StartableOperation CreateOperation(OperationInput input)
    {
        var logSink = new OperationLogSink();
        // The parent scope is captured so the "inner" logger resolves outside the child scope.
        // Resolving it from the child would return the decorator again.
        var parentScope = _lifetimeScope;
        var operationScope = _lifetimeScope.BeginLifetimeScope(builder =>
        {
            builder.RegisterGeneric(typeof(OperationLogDecorator<>))
                .As(typeof(ILogger<>))
                .WithParameter(
                    (pi, _) => pi.Name == "inner",
                    (pi, _) => parentScope.Resolve(pi.ParameterType))
                .WithParameter(new TypedParameter(typeof(OperationLogSink), logSink))
                .InstancePerLifetimeScope();
        });

        var operation = (StartableOperation) operationScope.Resolve(GetOperationType(input));
        // Initialization must happen before Start. From here on the operation owns operationScope
        // and disposes it.
        operation.Initialize(input, logSink, operationScope);
        return operation;
    }
}
