/*
 * Wraps the file operations gRPC client for copy, move, delete, import and export. Each method
 * turns the given FileStructureItem sequence into an array of FileOperationItemModel that carries
 * only each item's path and container flag. It then logs the item count under the File scope and
 * awaits the matching gRPC call, returning its FileOperationResult unchanged. Destinations are
 * passed as their path only.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.FileOperation {
	[AppScope(scope: Scope.ApplicationComposition, onAction: AppUsing.Icon)]
	public class FileOperationService : IFileOperationService {
		private readonly IFileOperationsGrpcService _fileOperationsGrpcService;
		private readonly IMelranexLogger _logger;

		public FileOperationService(IFileOperationsGrpcService fileOperationsGrpcService, IMelranexLogger logger) {
			_fileOperationsGrpcService = fileOperationsGrpcService;
			_logger = logger;
		}

		public async Task<FileOperationResult> CopyFiles(IEnumerable<FileStructureItem> files, Folder destination) {
			// ToArray enumerates the input once, so the logged count and the items sent are the
			// same snapshot; an empty sequence still logs 0 items and still reaches the gRPC call.
			FileOperationItemModel[] fileOperationModels = files.Select(x => new FileOperationItemModel(x.Path, x.IsContainer)).ToArray();

			_logger.Info($"Initiating copy files for {fileOperationModels.Length} items.", MelranexLoggerScope.File);

			// There is no try/catch, so an exception from the gRPC call surfaces through the
			// returned task.
			return await _fileOperationsGrpcService.CopyFiles(fileOperationModels, destination.Path);
		}

		public async Task<FileOperationResult> MoveFiles(IEnumerable<FileStructureItem> files, Folder destination) {
			FileOperationItemModel[] fileOperationModels = files.Select(x => new FileOperationItemModel(x.Path, x.IsContainer)).ToArray();

			_logger.Info($"Initiating move files for {fileOperationModels.Length} items.", MelranexLoggerScope.File);

			return await _fileOperationsGrpcService.MoveFiles(fileOperationModels, destination.Path);
		}

		public async Task<FileOperationResult> DeleteFiles(IEnumerable<FileStructureItem> files) {
			FileOperationItemModel[] fileOperationModels = files.Select(x => new FileOperationItemModel(x.Path, x.IsContainer)).ToArray();

			_logger.Info($"Initiating delete files for {fileOperationModels.Length} items.", MelranexLoggerScope.File);

			return await _fileOperationsGrpcService.DeleteFiles(fileOperationModels);
		}

		/// <summary>
		/// deleteSourceFiles and actionType are not read here; they are forwarded as-is to the gRPC
		/// import call.
		/// </summary>
		public async Task<FileOperationResult> ImportFiles(IEnumerable<FileStructureItem> files, Folder destination, bool deleteSourceFiles, FileActionType actionType) {
			FileOperationItemModel[] fileOperationModels = files.Select(x => new FileOperationItemModel(x.Path, x.IsContainer)).ToArray();

			_logger.Info($"Initiating import files for {fileOperationModels.Length} items.", MelranexLoggerScope.File);

			return await _fileOperationsGrpcService.ImportFiles(fileOperationModels, destination.Path, deleteSourceFiles, actionType);
		}

		/// <summary>
		/// Uses the same projection as import; the analytics custom dimension is forwarded
		/// untouched alongside the destination path.
		/// </summary>
		public async Task<FileOperationResult> ExportFiles(IEnumerable<FileStructureItem> files, Folder destination, bool deleteSourceFiles, AnalyticsCustomDim customDimension) {
			FileOperationItemModel[] fileOperationModels = files.Select(x => new FileOperationItemModel(x.Path, x.IsContainer)).ToArray();

			_logger.Info($"Initiating export files for {fileOperationModels.Length} items.", MelranexLoggerScope.File);

			return await _fileOperationsGrpcService.ExportFiles(fileOperationModels, destination.Path, deleteSourceFiles, customDimension);
		}
	}
}
