/*
 * Builds the handler that reconciles one file system item. Each GetFor call resolves a
 * ReconciledFileInfo from the container, initialises it with the item, maps a reconciler action to
 * a handler type, and resolves that type with the same info. The first overload asks the info for
 * the action, and the second uses the caller's action.
 */
using System;
using Autofac;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule.Services;

internal class ReconcilerHandlerFactory : IReconcilerHandlerFactory
{
    private readonly IComponentContext _componentContext;

    public ReconcilerHandlerFactory(IComponentContext componentContext)
    {
        _componentContext = componentContext;
    }

    public IReconcilerHandler GetFor(FileSystemItem path)
    {
        // Init is called before GetAction, so the action is read only after the info holds this
        // item.
        var info = _componentContext.Resolve<ReconciledFileInfo>();
        info.Init(path);

        var handler = GetHandler(info.GetAction());

        // The TypedParameter fills the handler's ReconciledFileInfo constructor argument with this
        // initialised instance.
        return (IReconcilerHandler)_componentContext.Resolve(handler, new TypedParameter(typeof(ReconciledFileInfo), info));
    }

    public IReconcilerHandler GetFor(FileSystemItem path, ReconcilerAction action)
    {
        var info = _componentContext.Resolve<ReconciledFileInfo>();
        info.Init(path);

        // The info is still initialised, but its own action is not consulted.
        var handler = GetHandler(action);

        return (IReconcilerHandler)_componentContext.Resolve(handler, new TypedParameter(typeof(ReconciledFileInfo), info));
    }

    /// <summary>
    /// Rename, Outdated and Error all map to ErrorHandler, and any value outside the listed cases
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public static Type GetHandler(ReconcilerAction action)
    {
        return action switch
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
}
