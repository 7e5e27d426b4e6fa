/*
 * Tracks running file operations by ID and routes their progress events to a dialog chosen per
 * operation type. OperationStarted must come first: it opens either the primary progress bar or a
 * secondary dialog and registers the model. Every later callback looks the model up by ID and
 * throws if it is absent. OperationCompleted forwards the result and removes the entry, after
 * which further events for that ID throw.
 */
namespace EvriLix.Services.Progress
{
	using EvriLix.SystemBase;
	using EvriLix.SystemBase.Utils;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using EvriLix.Data.Client.Contracts.Windows;
	using EvriLix.Data.Enums;
	using EvriLix.Data.Models;
	using EvriLix.FileExplorer.Messages;
	using EvriLix.Services.GlobalMessengerService;
	using EvriLix.Services.Progress.Models;
	using EvriLix.Shell;
	using EvriLix.Shell.Messages;

	[AppScope(Scope.Application, true, AppUsing.None)]
	public class OperationProgressService : IOperationProgressService
	{
		private readonly IProgressDialogService _progressDialogService;
		private readonly IGlobalMessengerService _globalMessengerService;

		/// <summary>
		/// Holds one entry per started, not yet completed operation; it is the only state shared by
		/// the callbacks.
		/// </summary>
		private readonly Dictionary<Guid, OperationProgressModel> _operations = new Dictionary<Guid, OperationProgressModel>();

		public OperationProgressService(IProgressDialogService progressDialogService, IGlobalMessengerService globalMessengerService)
		{
			_progressDialogService = progressDialogService;
			_globalMessengerService = globalMessengerService;
		}

		public async Task<ProgressStartResult> OperationStarted(Guid operationId, ProgressOperationType operationType)
		{
			// A repeated start reports Duplicate without opening a second dialog or replacing the
			// existing model.
			if (IsOperationAlreadyStarted(operationId))
				return ProgressStartResult.Duplicate;

			var dialogType = GetDialogType(operationType);

			IProgressHandlerViewModel progressView;
			switch (dialogType)
			{
				case ProgressViewType.Secondary:
					progressView = await _progressDialogService.ShowProgressBarDialog(operationType);
					break;
				case ProgressViewType.Primary:
					progressView = await _progressDialogService.ShowProgressBar();
					break;
				default:
					// Cannot be reached in practice because GetDialogType throws first for any
					// unmapped operation type.
					throw new Exception($"Unknown dialog type {dialogType} for {operationType} operation {operationId}");
			}

			var model = new OperationProgressModel(operationId, operationType, dialogType, progressView);

			_operations[operationId] = model;
			return ProgressStartResult.Success;
		}

		public void ItemDiscovered(Guid operationId, FileOperationDiscoveredFile file)
		{
			var model = GetOperation(operationId);
			model.ProgressView.ItemDiscovered(file);
		}

		public void DiscoveryCompleted(Guid operationId, FileOperationDiscoveredFile[] discoveredItems)
		{
			var model = GetOperation(operationId);
			// Discovery results go to the global messenger rather than to the progress view.
			_globalMessengerService.PostGlobalMessage(new FilesOperationDiscoveryCompletedMessage(model.OperationType, discoveredItems));
		}

		public void OperationStatusChanged(Guid operationId, FileSystemOperationStatus oldStatus, FileSystemOperationStatus newStatus)
		{
			var model = GetOperation(operationId);
			model.ProgressView.OperationStatusChanged(newStatus);
		}

		public ProgressUpdateResult OperationProgressUpdated(Guid operationId, ulong progress, ulong progressTotal)
		{
			var model = GetOperation(operationId);

			try
			{
				// A cancellation from the view's token is reported back to the caller, and the
				// progress values are not applied.
				if (model.ProgressView.Token.IsCancellationRequested)
					return ProgressUpdateResult.Cancelled;

				model.ProgressView.OperationProgressUpdated(progress, progressTotal);
			}
			catch (ObjectDisposedException)
			{
				return ProgressUpdateResult.Cancelled;
			}

			return ProgressUpdateResult.Updated;
		}

		public void ItemCompleted(Guid operationId, FileOperationCompletedFile file)
		{
			var model = GetOperation(operationId);
			model.ProgressView.ItemCompleted(file);
		}

		public void OperationCompleted(Guid operationId, FileOperationResult result)
		{
			var model = GetOperation(operationId);

			model.ProgressView.OperationCompleted(result);

			// Removal comes after the view is notified, so the model is still found during the
			// OperationCompleted call.
			_operations.Remove(operationId);
		}

		private bool IsOperationAlreadyStarted(Guid operationId)
		{
			return _operations.Any(x => x.Key == operationId);
		}

		private ProgressViewType GetDialogType(ProgressOperationType operationType)
		{
			// Copy, Move and Delete share the primary progress bar; ConvertToLocker gets its own
			// dialog; any other type throws.
			switch (operationType)
			{
				case ProgressOperationType.Copy:
				case ProgressOperationType.Move:
				case ProgressOperationType.Delete:
					return ProgressViewType.Primary;

				case ProgressOperationType.ConvertToLocker:
					return ProgressViewType.Secondary;
			}

			throw new Exception($"Could not return dialog type for operation {operationType}");
		}

		private OperationProgressModel GetOperation(Guid operationId)
		{
			if (_operations.TryGetValue(operationId, out var operation)) return operation;
			throw new Exception($"Could not update operation progress. Operation with ID {operationId} not found.");
		}
	}
}
