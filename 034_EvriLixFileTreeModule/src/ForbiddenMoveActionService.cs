/*
 * Finds items that sit somewhere the file tree does not allow, and moves them back to the local
 * path that matches their tree node. ResolveMoveActionInfo decides whether an item is misplaced
 * and returns the move to make, or null. PerformMoveAction first recreates missing ancestor
 * directories as placeholders, then moves the file or directory.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class ForbiddenMoveActionService(
    ISyncRootPathProvider syncRootPathProvider,
    ICloudFilterApi cloudFilterApi,
    IFileOperationWrapper fileOperationWrapper,
    ILogger<ForbiddenMoveActionService> logger,
    IExceptionHandler<ForbiddenMoveActionService> exceptionHandler,
    Func<ReconciledFileInfo> fileInfoFactory) : IForbiddenMoveActionService
    {
        public void PerformMoveAction(MoveActionInfo moveInfo)
        {
            // Placeholders are created inside their parent's local directory, so parents must come
            // first. The enumeration order is reversed for that, and the root is skipped because
            // it always exists.
            var missingNodes = moveInfo.OriginalNode
                .EnumerateAncestors()
                .Where(n => n.Id != FileTreeConstants.ROOT_ID)
                .Reverse();

            foreach (var node in missingNodes)
            {
                if (!fileOperationWrapper.DirectoryExists(syncRootPathProvider.FromTreePath(node.Path)))
                {
                    // Only creates an ancestor whose local directory is missing. Its parent was
                    // handled earlier in the loop, or is the root.
                    cloudFilterApi.CreatePlaceholders([node], syncRootPathProvider.FromTreePath(node.Parent!.Path));
                }
            }

            if (moveInfo.IsDirectory)
            {
                fileOperationWrapper.MoveDir(moveInfo.PreviousPath, moveInfo.NewPath);
            }
            else
            {
                fileOperationWrapper.Move(moveInfo.PreviousPath, moveInfo.NewPath);
            }
        }

        public MoveActionInfo? ResolveMoveActionInfo(FileSystemItem item)
        {
            try
            {
                var path = item.Path;
                var fileInfo = fileInfoFactory.Invoke();
                fileInfo.Init(item);

                // Items with no cloud tag or no tree node are not managed by the sync, so moving
                // them is never forbidden.
                if (!fileInfo.HasCloudTag || !fileInfo.HasNode)
                {
                    return null;
                }

                // A node whose Id equals its LockerId is a locker root, and the sync root is the
                // place it belongs.
                if (fileInfo.Node.Id == fileInfo.Node.LockerId && syncRootPathProvider.IsInRoot(path))
                {
                    return null;
                }

                // Any other node placed directly in the sync root has left its locker.
                if (fileInfo.Node.Id != fileInfo.Node.LockerId && syncRootPathProvider.IsInRoot(path))
                {
                    return GetMoveActionInfo(path, fileInfo);
                }

                var parentInfo = cloudFilterApi.GetBasicPlaceholderInfo(path.GetParentPath());

                // A move inside the same locker is allowed. No placeholder info for the parent
                // also means no action.
                if (parentInfo is null || parentInfo.FileIdentity.LockerId == fileInfo.Node.LockerId)
                {
                    return null;
                }

                return GetMoveActionInfo(path, fileInfo);
            }
            catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
            {
                logger.LogWarning("Failed to resolve the forbidden action handler because the file does not exist.");
                return null;
            }
            catch (Exception e)
            {
                exceptionHandler.HandleAsWarning(e, "Failed to resolve the forbidden action handler");
                return null;
            }
        }

        private MoveActionInfo GetMoveActionInfo(string localPath, ReconciledFileInfo fileInfo)
        {
            // The target comes from the node's tree path, so the move restores the position
            // recorded in the tree.
            string originalPath = fileInfo.Node.Path;
            var expectedLocalPath = syncRootPathProvider.FromTreePath(originalPath);
            return new MoveActionInfo
            {
                PreviousPath = localPath,
                NewPath = expectedLocalPath.ToString(),
                OriginalNode = fileInfo.Node,
                IsDirectory = fileInfo.IsDirectory
            };
        }
    }
