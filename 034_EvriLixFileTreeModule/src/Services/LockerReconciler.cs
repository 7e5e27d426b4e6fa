/*
 * Runs locker reconciliation over a batch of disk paths and collects the file operations it
 * produces. For each path, the factory supplies a handler. The handler's Reconcile result is kept
 * only when it holds a FileOperationRequest. The handler's Action feeds a single summary log
 * entry, and paths are written there only through GetHashedPath. Exceptions thrown by Reconcile
 * are reported per path and skipped, so the remaining paths still run.
 */
using Microsoft.Extensions.Logging;
using EvriLix.FileTreeModule.Contracts;
using EvriLix.FileTreeModule.Models;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Data;
using OneOf;
using OneOf.Types;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace EvriLix.FileTreeModule.Services {
	internal class LockerReconciler: ILockerReconciler {
		private readonly IPathHashConverter						_pathHashConverter;
		private readonly IExceptionHandler<LockerReconciler>	_exceptionHandler;
		private readonly ILockerReconcilerHandlerFactory		_lockerReconcilerHandlerFactory;
		private readonly ILogger<LockerReconciler>				_logger;

		public LockerReconciler(
			IPathHashConverter							pathHashConverter,
			IExceptionHandler<LockerReconciler>			exceptionHandler,
			ILockerReconcilerHandlerFactory				lockerReconcilerHandlerFactory,
			ILogger<LockerReconciler>					logger) {
			_pathHashConverter					= pathHashConverter;
			_exceptionHandler					= exceptionHandler;
			_lockerReconcilerHandlerFactory		= lockerReconcilerHandlerFactory;
			_logger								= logger;
		}

		/// <summary>
		/// Results keep the order of diskItems, but a path that yields None or throws adds no
		/// request, so the array can be shorter than the input. Empty input returns an empty array
		/// and logs "None count: 0".
		/// </summary>
		public async Task<FileOperationRequest[]> GetRequests(string[] diskItems) {
			var reconciliationResults		= new List<FileOperationRequest>();
			var builder						= new StringBuilder("Reconciler assigned following actions to lockers:\n");
			var noneCount					= 0;
			foreach (var diskItem in diskItems) {
				// GetFor runs outside the try in GetReconcileResult, so an exception here
				// propagates out of GetRequests.
				var handler					= _lockerReconcilerHandlerFactory.GetFor(diskItem);
				var reconcileResult			= await GetReconcileResult(diskItem, handler);
				// The tally uses the handler's Action whatever Reconcile returned, so a non-None
				// action is still listed even when its reconcile failed.
				if (handler.Action		== LockerReconcilerAction.None) {
					noneCount++;
				} else {
					builder.AppendLine($"{_pathHashConverter.GetHashedPath(diskItem)}: {handler.Action}");
				}
				// IsT0 is true when the OneOf holds a FileOperationRequest rather than None.
				if (reconcileResult.IsT0) {
					reconciliationResults.Add(reconcileResult.AsT0);
				}
			}
			builder.AppendLine($"None count: {noneCount}");
			_logger.LogInformation(builder.ToString());
			return reconciliationResults.ToArray();
		}

		private async Task<OneOf<FileOperationRequest, None>> GetReconcileResult(string path, ILockerReconcilerHandler handler) {
			try {
				// Awaiting inside the try lets faults from the asynchronous work be caught as
				// well.
				return await handler.Reconcile(path);
			} catch (Exception exception) {
				_exceptionHandler.HandleAsError(exception, $"Locker reconciliation failed for file `{_pathHashConverter.GetHashedPath(path)}`");
				return new None();
			}
		}
	}
}
