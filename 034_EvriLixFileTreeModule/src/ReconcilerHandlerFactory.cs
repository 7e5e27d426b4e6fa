/*
 * Builds the handler for a file system item. It resolves a new ReconciledFileInfo from the Autofac
 * container, initialises it with the item, and then resolves the handler type mapped to an action,
 * passing that info into the handler's constructor. The action comes from the info's own GetAction
 * or from the caller.
 */
using Autofac;
using EvriLix.Shared;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ReconcilerHandlerFactory : IReconcilerHandlerFactory
{
    private readonly IComponentContext _componentContext;

    public ReconcilerHandlerFactory(IComponentContext componentContext)
    {
        _componentContext = componentContext;
    }

    public IReconcilerHandler GetFor(FileSystemItem path)
    {
        var fileInfo = _componentContext.Resolve<ReconciledFileInfo>();
        fileInfo.Init(path);
        // The TypedParameter fills the handler's ReconciledFileInfo constructor argument with this
        // initialised instance, while the container supplies the handler's other dependencies.
        return (IReconcilerHandler)_componentContext.Resolve(
            GetHandler(fileInfo.GetAction()),
            new TypedParameter(typeof(ReconciledFileInfo), fileInfo));
    }

    /// <summary>
    /// Lets the caller force the action. The info is still initialised with the item, but its own
    /// computed action is not consulted here.
    /// </summary>
    public IReconcilerHandler GetFor(FileSystemItem path, ReconcilerAction action)
    {
        var fileInfo = _componentContext.Resolve<ReconciledFileInfo>();
        fileInfo.Init(path);
        return (IReconcilerHandler)_componentContext.Resolve(GetHandler(action),
            new TypedParameter(typeof(ReconciledFileInfo), fileInfo));
    }

    /// <summary>
    /// Several actions share one type: Rename, Outdated and Error all map to ErrorHandler. Any
    /// value not listed throws ArgumentOutOfRangeException.
    /// </summary>
    public static Type GetHandler(ReconcilerAction action) => action switch
    {
        ReconcilerAction.None => typeof(NoneHandler),
        ReconcilerAction.ChangedLocally => typeof(ChangedLocallyHandler),
        ReconcilerAction.ChangedRemotely => typeof(ChangedRemotelyHandler),
        ReconcilerAction.Remove => typeof(RemoveHandler),
        ReconcilerAction.Rename => typeof(ErrorHandler),
        ReconcilerAction.ChangedAndRenamed => typeof(ChangedAndRenamedHandler),
        ReconcilerAction.New => typeof(NewHandler),
        ReconcilerAction.Conflict => typeof(ConflictHandler),
        ReconcilerAction.Ignore => typeof(IgnoreHandler),
        ReconcilerAction.Outdated => typeof(ErrorHandler),
        ReconcilerAction.NameCollisionWithUntracked => typeof(NameCollisionWithUntrackedHandler),
        ReconcilerAction.NameCollisionWithAbandoned => typeof(NameCollisionWithAbandonedHandler),
        ReconcilerAction.AbandonedModified => typeof(AbandonedModifiedHandler),
        ReconcilerAction.Error => typeof(ErrorHandler),
        _ => throw new ArgumentOutOfRangeException(nameof(action), action, null)
    };
}
