/*
 * Exposes the collision service over an IPC interface. ResolveOperation passes the conflict data
 * on unchanged. ResolveFile and ResolveFolder first rebuild a domain FileSystemOperationItem from
 * the transport DTO and then delegate. Every decision comes from the injected collision service,
 * and this class keeps no other state.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Models;
using EvriLix.Data.Models.CollisionResolver;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Structure;
using File = EvriLix.FileSystem.Shared.Structure.File;

// ReSharper disable once CheckNamespace
namespace EvriLix.Services.FileSystemOperationCollision
{
    public class FileSystemOperationCollisionResolveGrpcServer : IGrpcService<IFileSystemOperationCollisionResolveGrpcService>, IFileSystemOperationCollisionResolveGrpcService
    {
        private readonly IFileSystemOperationCollisionService _fileSystemOperationCollisionService;

        public FileSystemOperationCollisionResolveGrpcServer(
            IFileSystemOperationCollisionService fileSystemOperationCollisionService)
        {
            _fileSystemOperationCollisionService = fileSystemOperationCollisionService;
        }

        /// <summary>
        /// Forwards the conflict data as received; the returned task completes when the wrapped
        /// service has a decision.
        /// </summary>
        public Task<FileSystemOperationCollisionDecision> ResolveOperation(FileConflictData fileConflictData)
        {
            return _fileSystemOperationCollisionService.ResolveOperation(fileConflictData);
        }

        public Task<FileSystemOperationCollisionDecision> ResolveFile(FileSystemOperationItemDTO fileSystemOperationItemDTO)
        {
            var fileSystemOperationItem = GetFileSystemOperationItem(fileSystemOperationItemDTO);
            return _fileSystemOperationCollisionService.ResolveFile(fileSystemOperationItem);
        }

        public Task<FileSystemOperationCollisionDecision> ResolveFolder(FileSystemOperationItemDTO fileSystemOperationItemDTO)
        {
            var fileSystemOperationItem = GetFileSystemOperationItem(fileSystemOperationItemDTO);
            return _fileSystemOperationCollisionService.ResolveFolder(fileSystemOperationItem);
        }

        /// <summary>
        /// Turns the flat DTO back into a domain item: IsContainer false gives a File and true
        /// gives a Folder, both built from Path, while DestinationPath, Operation and Size are
        /// copied across. Which resolver runs is fixed by whether the caller used ResolveFile or
        /// ResolveFolder, not by IsContainer.
        /// </summary>
        private FileSystemOperationItem GetFileSystemOperationItem(FileSystemOperationItemDTO fileSystemOperationItemDTO)
        {
            FileStructureItem item =
                !fileSystemOperationItemDTO.IsContainer ? new File(fileSystemOperationItemDTO.Path)
                : new Folder(fileSystemOperationItemDTO.Path);

            return new FileSystemOperationItem()
            {
                DestinationPath = fileSystemOperationItemDTO.DestinationPath,
                Item = item,
                Operation = fileSystemOperationItemDTO.Operation,
                Size = fileSystemOperationItemDTO.Size
            };
        }
    }
}
