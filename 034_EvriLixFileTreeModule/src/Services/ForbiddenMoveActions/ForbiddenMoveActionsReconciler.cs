/*
 * Turns file system items into move actions through the forbidden-move service, keeping only the
 * items that resolve to an action. It orders those actions so that each move's target parent
 * already exists on disk or is the new path of an earlier move. Moves taken from a directory that
 * has already been moved get their source rewritten under its new location. The source paths of
 * the ordered actions are published to subscribers, and then each move is performed in that order.
 */
using Microsoft.Extensions.Logging;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.Shared.Contracts.Reactive.Observable;
using EvriLix.Shared.Contracts.Wrappers.IO;
using EvriLix.Shared.Core.Extensions;
using EvriLix.Shared.Core.Helpers;
using EvriLix.Shared.Data;
using R3;
using System;
using System.Collections.Generic;
using System.Linq;
using MoveActionInfo = EvriLix.FileTreeModule.Models.MoveActionInfo;

namespace EvriLix.FileTreeModule.Services.ForbiddenMoveActions;

internal class ForbiddenMoveActionsReconciler : IForbiddenMoveActionsReconciler, IInvalidReconciledActionsSource
{
    private readonly ILogger<ForbiddenMoveActionsReconciler> _logger;
    private readonly IForbiddenMoveActionService _forbiddenMoveActionService;
    private readonly IFileOperationWrapper _fileOperationWrapper;
    /// <summary>
    /// Each emitted array holds the source paths of one reconcile pass. Outside code sees it only
    /// through ForbiddenActionsTargets.
    /// </summary>
    private readonly Subject<string[]> _forbiddenActionsSubject = new();

    public ForbiddenMoveActionsReconciler(
        IForbiddenMoveActionService forbiddenMoveActionService,
        ILogger<ForbiddenMoveActionsReconciler> logger,
        IFileOperationWrapper fileOperationWrapper)
    {
        _forbiddenMoveActionService = forbiddenMoveActionService;
        _logger = logger;
        _fileOperationWrapper = fileOperationWrapper;
    }

    public Observable<string[]> ForbiddenActionsTargets => _forbiddenActionsSubject.AsObservable();

    /// <summary>
    /// Items for which the service returns null are dropped. With no actions left, nothing is
    /// logged, published or moved.
    /// </summary>
    public void Reconcile(FileSystemItem[] filePaths)
    {
        var createdActions = filePaths
            .Select(p => _forbiddenMoveActionService.ResolveMoveActionInfo(p))
            .Where(a => a is not null)
            .Select(a => a!)
            .ToArray();

        // ToArray makes the lazy sort run to the end before publishing, so the published and
        // performed paths are the adjusted ones.
        var actionsSorted = SortActionsTopologically(createdActions).ToArray();
        if (actionsSorted.Length == 0)
        {
            return;
        }

        _logger.LogInformation("Total forbidden actions found: {ActionsCount}", actionsSorted.Length);
        // Subscribers get the paths before any move is performed.
        _forbiddenActionsSubject.OnNext(actionsSorted.SelectToArray(x => x.PreviousPath));

        foreach (var action in actionsSorted)
        {
            _logger.LogDebug("Current path is `{CurrentPath}`, expected path is `{NewPath}`", action.PreviousPath, action.NewPath);
            _forbiddenMoveActionService.PerformMoveAction(action);
        }
    }

    /// <summary>
    /// Actions whose target parent never becomes ready are yielded at the end in their original
    /// order, with PreviousPath left unadjusted.
    /// </summary>
    private IEnumerable<MoveActionInfo> SortActionsTopologically(MoveActionInfo[] createdActions)
    {
        var moveActionsToSort = new List<MoveActionInfo>(createdActions);

        var actionsQueue = new Queue<MoveActionInfo>();
        var futurePaths = new HashSet<string>();
        var oldToNewPathsMap = new Dictionary<string, string>();

        // Queues pending actions whose target parent exists on disk or is the new path of an
        // action already dequeued. On the first call futurePaths is empty, so only the disk
        // counts.
        void EnqueueActionsWithReadyTarget()
        {
            moveActionsToSort.Remove(a =>
            {
                var operationWillCreateTarget = futurePaths.Contains(a.NewPath.GetParentPath());
                var targetExists = _fileOperationWrapper.DirectoryExists(a.NewPath.GetParentPath());

                return targetExists || operationWillCreateTarget;
            }, actionsQueue.Enqueue);
        }

        EnqueueActionsWithReadyTarget();

        while (actionsQueue.TryDequeue(out var currentAction))
        {
            // This mapping lets later children of this source have their paths rewritten by
            // GetAdjustedPath.
            oldToNewPathsMap[currentAction.PreviousPath] = currentAction.NewPath;
            futurePaths.Add(currentAction.NewPath);

            var adjustedPath = GetAdjustedPath(currentAction, oldToNewPathsMap);

            // Direct children of this action's source are queued right behind it, so they run
            // after their parent has moved.
            var removedCount = moveActionsToSort.RemoveAll(a =>
            {
                var sourceHasChildren = PathHelper.IsDirectChild(a.PreviousPath, currentAction.PreviousPath);

                if (!sourceHasChildren)
                {
                    return false;
                }

                var targetExists = _fileOperationWrapper.DirectoryExists(a.NewPath.GetParentPath());
                var operationWillCreateTarget = futurePaths.Contains(a.PreviousPath.GetParentPath());

                if (targetExists || operationWillCreateTarget)
                {
                    return true;
                }

                return false;
            }, actionsQueue.Enqueue);

            // This is set only after RemoveAll, because the child test compares against the
            // unadjusted source path.
            currentAction.PreviousPath = adjustedPath;
            yield return currentAction;

            // The whole pending list is scanned again only when no children were queued, so
            // actions whose target parent has just become a future path still get picked up.
            if (removedCount == 0 && moveActionsToSort.Count != 0)
            {
                EnqueueActionsWithReadyTarget();
            }
        }

        foreach (var remainingAction in moveActionsToSort)
        {
            yield return remainingAction;
        }
    }

    /// <summary>
    /// Example: if /a was mapped to /b and PreviousPath is /a/c, the parent /a is found and /b/c is
    /// returned. Only the direct parent is looked up, and Replace swaps every occurrence of the
    /// parent string.
    /// </summary>
    private static string GetAdjustedPath(MoveActionInfo currentAction, Dictionary<string, string> oldToNewPathsMap)
    {
        var sourceParentPath = currentAction.PreviousPath.GetParentPath();

        if (oldToNewPathsMap.TryGetValue(sourceParentPath, out var newSourceParentPath))
        {
            return currentAction.PreviousPath.Replace(sourceParentPath, newSourceParentPath);
        }

        return currentAction.PreviousPath;
    }
}
