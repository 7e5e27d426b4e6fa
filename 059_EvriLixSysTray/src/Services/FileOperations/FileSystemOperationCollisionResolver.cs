/*
 * Passes collision questions raised during file-system operations to a remote gRPC service and
 * returns its decision unchanged. Whole-operation conflicts are forwarded as received. Single file
 * or folder items are first flattened by GetFileSystemOperationItemDTO into a plain transfer
 * object.
 */
using System.Threading.Tasks;

using EvriLix.Core.Contracts;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.FileOperations {
    [AppScope(lifetimeScope: true, appUsing: AppUsing.SysTray)]
    public class FileSystemOperationCollisionResolver : IFileSystemOperationCollisionResolver {
        private readonly IFileSystemOperationCollisionResolveGrpcService _collisionResolverGrpcService;

        public FileSystemOperationCollisionResolver(IFileSystemOperationCollisionResolveGrpcService collisionResolverGrpcService) {
            _collisionResolverGrpcService = collisionResolverGrpcService;
        }

        public Task<FileSystemOperationCollisionDecision> ResolveOperation(FileConflictData fileConflictData) {
            return _collisionResolverGrpcService.ResolveOperation(fileConflictData);
        }

        /// <summary>
        /// Files and folders use the same DTO; only the remote method called tells them apart.
        /// </summary>
        public Task<FileSystemOperationCollisionDecision> ResolveFile(FileSystemOperationItem fileSystemOperationItem) {
            var fileSystemOperationItemDTO = GetFileSystemOperationItemDTO(fileSystemOperationItem);
            return _collisionResolverGrpcService.ResolveFile(fileSystemOperationItemDTO);
        }

        public Task<FileSystemOperationCollisionDecision> ResolveFolder(FileSystemOperationItem fileSystemOperationItem) {
            var fileSystemOperationItemDTO = GetFileSystemOperationItemDTO(fileSystemOperationItem);
            return _collisionResolverGrpcService.ResolveFolder(fileSystemOperationItemDTO);
        }

        private FileSystemOperationItemDTO GetFileSystemOperationItemDTO(FileSystemOperationItem fileSystemOperationItem) {
            // Lifts the item's path and container flag to the top level beside the destination,
            // operation and size.
            return new FileSystemOperationItemDTO {
                DestinationPath = fileSystemOperationItem.DestinationPath,
                IsContainer = fileSystemOperationItem.Item.IsContainer,
                Path = fileSystemOperationItem.Item.Path,
                Operation = fileSystemOperationItem.Operation,
                Size = fileSystemOperationItem.Size,
            };
        }
    }
}
