using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Languages;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Logging.Interfaces;
using EvriLix.Services.FileOperation;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileExplorer.CommandHandlers
{
  /// <summary>
  /// Deletes explorer items through the tray's file operations. Both kinds delete the local
  /// files: on a cloud locker with the trash bin the sync keeps them there (soft delete).
  /// </summary>
  [AppScope]
  public class ExplorerItemDeleteCommandHandler : IExplorerItemDeleteCommandHandler
  {
    private readonly IFileOperationService _fileOperationService;
    private readonly IMessageDialogService _messageDialogService;
    private readonly IMelranexLogger _logger;

    public ExplorerItemDeleteCommandHandler(
      IFileOperationService fileOperationService,
      IMessageDialogService messageDialogService,
      IMelranexLogger logger)
    {
      _fileOperationService = fileOperationService;
      _messageDialogService = messageDialogService;
      _logger = logger;
    }

    public Task<FileExplorerItem[]> Delete(FileExplorerItem[] items) => DeleteItems(items);

    public Task<FileExplorerItem[]> SoftDelete(FileExplorerItem[] items) => DeleteItems(items);

    /// <summary>
    /// Returns the items whose files are gone afterwards, so a refused or failed item stays listed.
    /// </summary>
    private async Task<FileExplorerItem[]> DeleteItems(FileExplorerItem[] items)
    {
      foreach (var item in items)
        item.IsDeleteInProgress = true;

      try
      {
        var result = await _fileOperationService.DeleteFiles(items.Select(i => i.Item));
        if (!result.Success)
          _messageDialogService.ShowErrorMessage(result.ExceptionMessage ?? Strings.CannotDeleteTryAgain);
      }
      catch (Exception e)
      {
        _logger.Error("Failed to delete files", e);
        _messageDialogService.ShowErrorMessage(Strings.CannotDeleteTryAgain);
      }
      finally
      {
        foreach (var item in items)
          item.IsDeleteInProgress = false;
      }

      return items.Where(i => !i.Item.Exists()).ToArray();
    }
  }
}
