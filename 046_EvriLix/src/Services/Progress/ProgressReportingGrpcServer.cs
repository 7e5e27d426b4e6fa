/*
 * Receives progress callbacks as a gRPC service and hands each one to IOperationProgressService
 * with the same arguments. Only OperationStarted and OperationProgressUpdated pass back the
 * service's result. The other calls return an already completed task once the service call
 * returns.
 */
using System;
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;

namespace EvriLix.Services.Progress {
	public class ProgressReportingGrpcServer : IGrpcService<IProgressReportingGrpcService>, IProgressReportingGrpcService {
		private readonly IOperationProgressService _operationProgressService;

		public ProgressReportingGrpcServer(IOperationProgressService operationProgressService) {
			_operationProgressService = operationProgressService;
		}

		public Task<ProgressStartResult> OperationStarted(Guid operationId, ProgressOperationType operationType) {
			// The start result comes straight from the service's own task, returned without
			// awaiting.
			return _operationProgressService.OperationStarted(operationId, operationType);
		}
		public Task ItemDiscovered(Guid operationId, FileOperationDiscoveredFile file) {
			// These calls carry no reply, and none of them is async, so an exception from the
			// service is thrown directly from the method rather than through a task.
			_operationProgressService.ItemDiscovered(operationId, file);

			return Task.CompletedTask;
		}
		public Task DiscoveryCompleted(Guid operationId, FileOperationDiscoveredFile[] discoveredItems) {
			_operationProgressService.DiscoveryCompleted(operationId, discoveredItems);

			return Task.CompletedTask;
		}
		public Task OperationStatusChanged(Guid operationId, FileSystemOperationStatus oldStatus, FileSystemOperationStatus newStatus) {
			_operationProgressService.OperationStatusChanged(operationId, oldStatus, newStatus);

			return Task.CompletedTask;
		}
		public Task<ProgressUpdateResult> OperationProgressUpdated(Guid operationId, ulong progress, ulong progressTotal) {
			// The service answers synchronously, so its ProgressUpdateResult is wrapped in a
			// completed task.
			return Task.FromResult(_operationProgressService.OperationProgressUpdated(operationId, progress, progressTotal));
		}
		public Task ItemCompleted(Guid operationId, FileOperationCompletedFile file) {
			_operationProgressService.ItemCompleted(operationId, file);

			return Task.CompletedTask;
		}
		public Task OperationCompleted(Guid operationId, FileOperationResult result) {
			_operationProgressService.OperationCompleted(operationId, result);

			return Task.CompletedTask;
		}
	}
}
