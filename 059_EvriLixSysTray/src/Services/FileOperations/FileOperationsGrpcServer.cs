/*
 * Exposes file copy, move, delete, import and export over IPC by converting each incoming item
 * model into a Folder or File and handing the array to IFileOperationService. The service's
 * FileSystemOperationResult is then reshaped for the caller. Every operation shares the same two
 * helpers: GetFileStructureItems on the way in and GetFileOperationResult on the way out. The
 * reply holds the completed files, a localized error text chosen from the exception type, and the
 * success flag.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Melranex.Communication.Ipc.Annotations;

using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.Helpers;
using EvriLix.Data.Languages;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Operations;
using EvriLix.FileSystem.Shared.Services.FileOperation;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.SystemBase;
using File = EvriLix.FileSystem.Shared.Structure.File;

namespace EvriLix.SysTray.Services.FileOperations {
    public class FileOperationsGrpcServer : IGrpcService<IFileOperationsGrpcService>, IFileOperationsGrpcService {
        private readonly IFileOperationService _fileOperationService;

        public FileOperationsGrpcServer(IFileOperationService fileOperationService) {
            _fileOperationService = fileOperationService;
        }

        public async Task<FileOperationResult> CopyFiles(FileOperationItemModel[] items, string destination) {
            var fileStructureItems = GetFileStructureItems(items);
            var result = await _fileOperationService.CopyFiles(fileStructureItems, destination);

            return GetFileOperationResult(result);
        }

        public async Task<FileOperationResult> MoveFiles(FileOperationItemModel[] items, string destination) {
            var fileStructureItems = GetFileStructureItems(items);
            var result = await _fileOperationService.MoveFiles(fileStructureItems, destination);

            return GetFileOperationResult(result);
        }

        public async Task<FileOperationResult> DeleteFiles(FileOperationItemModel[] items) {
            var fileStructureItems = GetFileStructureItems(items);
            var result = await _fileOperationService.DeleteFiles(fileStructureItems);

            return GetFileOperationResult(result);
        }

        public async Task<FileOperationResult> ImportFiles(FileOperationItemModel[] items, string destination, bool deleteImportedFiles, FileActionType actionType) {
            var fileStructureItems = GetFileStructureItems(items);
            var result = await _fileOperationService.ImportFiles(fileStructureItems, destination, deleteImportedFiles, actionType);

            return GetFileOperationResult(result);
        }

        public async Task<FileOperationResult> ExportFiles(FileOperationItemModel[] items, string destination, bool deleteSourceFiles, AnalyticsCustomDim customDimension) {
            var fileStructureItems = GetFileStructureItems(items);
            var result = await _fileOperationService.ExportFiles(fileStructureItems, destination, deleteSourceFiles, customDimension);

            return GetFileOperationResult(result);
        }

        private FileOperationResult GetFileOperationResult(FileSystemOperationResult result) {
            // Only completed items that are File instances are reported; completed Folder items
            // are left out of the list.
            var completedFiles = result.CompletedItems.Where(x => x.Item is File).Select(x => new FileOperationCompletedFile(x.Item.Path, x.Size, x.DestinationPath)).ToArray();

            return new FileOperationResult {
                CompletedFiles = completedFiles,
                ExceptionMessage = GetExceptionMessage(result),
                Success = result.Success,
            };
        }

        private string GetExceptionMessage(FileSystemOperationResult result) {
            // Maps the exception to user text: none gives null, access denial gets its own
            // message, and any other exception that is not an out-of-space IOException gets the
            // generic one.
            return result.Exception switch {
                null => null,
                UnauthorizedAccessException _ => Strings.UnauthorisedGenericOperationError,
                System.IO.IOException _ => ExceptionHelper.IsNotEnoughSpaceException(result.Exception)
                    ? string.Format(Strings.NotEnoughSpaceError, PathConstants.AppDataPath.Substring(0, 3))
                    : Strings.FileOperationGenericError,
                _ => Strings.FileOperationGenericError,
            };
        }

        private FileStructureItem[] GetFileStructureItems(FileOperationItemModel[] items) {
            // Keeps one item per model, in the same order.
            return items.SelectToArray(GetFileStructureItem);
        }

        private static FileStructureItem GetFileStructureItem(FileOperationItemModel x) {
            // IsFolder alone decides the type; the path is not checked against the disk here.
            return x.IsFolder ? new Folder(x.Path) : new File(x.Path);
        }
    }
}
