/*
 * Shows a progress bar, or a progress dialog for an operation type, and returns its progress
 * handler view model.
 */
using System.Threading.Tasks;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Enums;

namespace EvriLix.Services.Progress;

public interface IProgressDialogService
{
  Task<IProgressHandlerViewModel> ShowProgressBar();

  Task<IProgressHandlerViewModel> ShowProgressBarDialog(ProgressOperationType operationType);
}
