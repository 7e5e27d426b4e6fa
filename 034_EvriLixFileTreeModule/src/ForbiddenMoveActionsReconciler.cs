/*
 * Turns a batch of file system items into forbidden-move actions and runs them in an order where
 * each destination's parent exists before the move. Actions come from IForbiddenMoveActionService.
 * They are sorted topologically, and their previous paths are published on ForbiddenActionsTargets
 * before any move happens. The sort also rewrites a child's previous path when its parent was
 * moved earlier in the batch. Actions it cannot place are still run, at the end.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.FileTreeModule;

internal class ForbiddenMoveActionsReconciler(
    IForbiddenMoveActionService forbiddenMoveActionService,
    ILogger<ForbiddenMoveActionsReconciler> logger,
    IFileOperationWrapper fileOperationWrapper) : IForbiddenMoveActionsReconciler, IInvalidReconciledActionsSource
    {
        private readonly Subject<string[]> _forbiddenActionsSubject = new();

        public Observable<string[]> ForbiddenActionsTargets => _forbiddenActionsSubject.AsObservable();

        public void Reconcile(FileSystemItem[] filePaths)
        {
            var createdActions = filePaths.Select(p => forbiddenMoveActionService.ResolveMoveActionInfo(p))
                .Where(a => a is not null)
                .Select(a => a!)
                .ToArray();

            // The sort is a lazy iterator that changes PreviousPath while it enumerates. ToArray
            // runs it once, so the published paths and the moves see the same values.
            var allSorted = SortActionsTopologically(createdActions).ToArray();

            if (allSorted.Length == 0)
            {
                return;
            }

            logger.LogInformation("Total forbidden actions found: {ActionsCount}", allSorted.Length);
            // Subscribers get the adjusted previous paths before the moves start, and only when
            // there is at least one action.
            _forbiddenActionsSubject.OnNext(allSorted.SelectToArray(x => x.PreviousPath));

            foreach (var moveAction in allSorted)
            {
                logger.LogDebug("Current path is `{CurrentPath}`, expected path is `{NewPath}`", moveAction.PreviousPath, moveAction.NewPath);
                forbiddenMoveActionService.PerformMoveAction(moveAction);
            }
        }

        private IEnumerable<MoveActionInfo> SortActionsTopologically(MoveActionInfo[] createdActions)
        {
            var moveActionsToSort = new List<MoveActionInfo>(createdActions);
            var actionsQueue = new Queue<MoveActionInfo>();
            var futurePaths = new HashSet<string>();

            // Queues every pending action whose destination parent already exists on disk or is
            // the destination of an action queued earlier. The second lambda receives each action
            // that is removed.
            void SortActionsWithValidParent()
            {
                moveActionsToSort.Remove(a =>
                    {
                        var isParentInFuture = futurePaths.Contains(a.NewPath.GetParentPath());
                        var parentExistsInFileSystem = fileOperationWrapper.DirectoryExists(
                            a.NewPath.GetParentPath());

                        return isParentInFuture || parentExistsInFileSystem;
                    },
                    dequeuedAction => actionsQueue.Enqueue(dequeuedAction));
            }

            // Seeds the queue; if nothing qualifies, the loop does not run and every action is
            // returned unsorted.
            SortActionsWithValidParent();

            // Maps each processed action's original previous path to its destination, so later
            // children can find where their parent went.
            Dictionary<string, string> pathDirtyMap = new();
            while (actionsQueue.TryDequeue(out var currentAction))
            {
                pathDirtyMap[currentAction.PreviousPath] = currentAction.NewPath;
                futurePaths.Add(currentAction.NewPath);
                // Worked out before this action's PreviousPath is changed, using the parent's
                // entry if the parent moved earlier.
                var currentActionAdjustedPath = GetAdjustedPath(currentAction, pathDirtyMap);

                // Queues pending direct children of this action's original location whose
                // destination parent exists, or whose current parent path is a recorded
                // destination.
                var enqueuedCount = moveActionsToSort.RemoveAll(
                    a =>
                    {
                        if (!a.PreviousPath.IsDirectChild(currentAction.PreviousPath))
                        {
                            return false;
                        }

                        if (fileOperationWrapper.DirectoryExists(a.NewPath.GetParentPath()) ||
                            futurePaths.Contains(a.PreviousPath.GetParentPath()))
                        {
                            return true;
                        }

                        return false;
                    },
                    dequeuedAction => actionsQueue.Enqueue(dequeuedAction));

                // When no child was freed, the whole pending list is scanned again, because this
                // action's destination may have made others valid.
                if (enqueuedCount == 0 && moveActionsToSort.Count != 0)
                {
                    SortActionsWithValidParent();
                }

                currentAction.PreviousPath = currentActionAdjustedPath;
                yield return currentAction;
            }

            // Returning remaining actions, even if we couldn't sort them.
            foreach (var action in moveActionsToSort)
            {
                yield return action;
            }
        }

        /// <summary>
        /// Example: "/a" was moved to "/x/a" and the current path is "/a/f". The parent "/a" is
        /// found, and the result is "/x/a/f". Only the direct parent is looked up.
        /// </summary>
        static string GetAdjustedPath(MoveActionInfo currentAction, Dictionary<string, string> oldToNewPathsMap)
        {
            var parentPath = currentAction.PreviousPath.GetParentPath();
            if (oldToNewPathsMap.TryGetValue(parentPath, out var newPath))
            {
                return currentAction.PreviousPath.Replace(
                    parentPath,
                    newPath);
            }

            return currentAction.PreviousPath;
        }
    }
