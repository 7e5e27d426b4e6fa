using System;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.FileSystem.Shared.Operations;

namespace EvriLix.SysTray.Services.Progress
{
	/// <summary>
	/// Progress calls for one operation are tied together by operationId. OperationStarted comes
	/// first and OperationCompleted closes the operation.
	/// </summary>
	public interface IProgressReportingClient
	{
		/// <summary>
		/// Notifies metadata processing has started to indicate the operation has been accepted
		/// </summary>
		/// <param name="operationId">Operation identifier</param>
		/// <param name="operationType">Type of the operation to be performed</param>
		Task<ProgressStartResult> OperationStarted(
			Guid operationId,
			ProgressOperationType operationType);

		/// <summary>
		/// Notifies when discovery and metadata processing has finished.
		/// </summary>
		Task DiscoveryCompleted(
			Guid operationId,
			FileOperationDiscoveredFile[] discoveredItems);

		/// <summary>
		/// Notifies when changes in the values of the required or optional parameters of an operation occur.
		/// </summary>
		/// <param name="operationId">Operation identifier</param>
		/// <param name="oldStatus">Old operation status</param>
		/// <param name="newStatus">New operation status</param>
		Task OperationStatusChanged(
			Guid operationId,
			FileSystemOperationStatus oldStatus,
			FileSystemOperationStatus newStatus);

		/// <summary>
		/// Notifies progress of the operation. Progress and ProgressTotal measure bytes of data.
		/// </summary>
		/// <param name="operationId">Operation identifier</param>
		/// <param name="progress">Cumulative number of completed bytes progressed</param>
		/// <param name="progressTotal">Total bytes to be progressed or calculated</param>
		Task<ProgressUpdateResult> OperationProgressUpdated(
			Guid operationId,
			ulong progress,
			ulong progressTotal);

		/// <summary>
		/// Reports one item found during discovery.
		/// </summary>
		Task ItemDiscovered(
			Guid operationId,
			FileSystemOperationItem item);

		/// <summary>
		/// Reports that one item has finished processing.
		/// </summary>
		Task ItemCompleted(
			Guid operationId,
			FileSystemOperationItem item);

		/// <summary>
		/// Final call for the operation, carrying its overall result.
		/// </summary>
		Task OperationCompleted(
			Guid operationId,
			FileOperationResult result);
	}
}
