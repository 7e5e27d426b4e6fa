/*
 * Immutable record tying a progress operation's id to its operation type, the kind of progress
 * view and the view model showing it; every property is set once in the constructor.
 */
using System;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Enums;

namespace EvriLix.Services.Progress.Models {
	public class OperationProgressModel {
		public Guid OperationId { get; }

		public ProgressViewType ProgressViewType { get; }
		public ProgressOperationType OperationType { get; }
		public IProgressHandlerViewModel ProgressView { get; }

		public OperationProgressModel(Guid operationId, ProgressOperationType operationType, ProgressViewType progressViewType, IProgressHandlerViewModel progressView) {
			OperationId = operationId;
			OperationType = operationType;
			ProgressViewType = progressViewType;
			ProgressView = progressView;
		}
	}
}
