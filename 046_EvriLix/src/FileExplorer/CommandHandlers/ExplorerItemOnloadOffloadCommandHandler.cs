/*
 * Switches explorer items between kept-locally and cloud-only states by calling the tray cloud
 * gRPC service for the current locker. Both public methods follow the same shape. Null input is
 * ignored, and a missing internet connection shows a warning and stops. Items are converted and
 * sent only when at least one of them is in a qualifying sync status. After that, the sync setting
 * is switched either way. The whole array is sent, not only the qualifying items.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Data.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Languages;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.Data.Models.Cloud;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Logging.Interfaces;
using EvriLix.Data.Client.Contracts.Windows;

namespace EvriLix.FileExplorer.CommandHandlers
{
  [AppScope]
  public class ExplorerItemOnloadOffloadCommandHandler : IExplorerItemOnloadOffloadCommandHandler
  {
    private readonly ITrayCloudGrpcService _trayCloudGrpcService;
    private readonly ICloudFileEventsService _cloudFileEventsService;
    private readonly IConnectivityClient _connectivityClient;
    private readonly IMessageDialogService _messageDialogService;
    private readonly ICurrentContainer _currentContainer;
    private readonly IMelranexLogger _logger;

    public ExplorerItemOnloadOffloadCommandHandler(
      ITrayCloudGrpcService trayCloudGrpcService,
      ICloudFileEventsService cloudFileEventsService,
      IConnectivityClient connectivityClient,
      IMessageDialogService messageDialogService,
      ICurrentContainer currentContainer,
      IMelranexLogger logger)
    {
      _trayCloudGrpcService = trayCloudGrpcService;
      _cloudFileEventsService = cloudFileEventsService;
      _connectivityClient = connectivityClient;
      _messageDialogService = messageDialogService;
      _currentContainer = currentContainer;
      _logger = logger;
    }

    public async Task MakeLocal(FileExplorerItem[] items)
    {
      // A null array returns before the connectivity check, so no warning dialog is shown.
      if (items == null)
        return;

      if (!await _connectivityClient.IsInternetConnectionAvailable(true))
      {
        _messageDialogService.ShowWarningMessage(Strings.CannotDownloadFile, string.Empty);
        return;
      }

      // Any single LocalOnly or CloudOnly item is enough for every item to be sent, whatever the
      // others' statuses.
      if (items.Any(si => si.SyncStatus == Data.Enums.FileStatus.LocalOnly || si.SyncStatus == Data.Enums.FileStatus.CloudOnly))
      {
        var filesToOnload = items.SelectToArray(ConvertFileExplorerItemToNLCloudFile);
        _logger.Info($"Initiating onload for {filesToOnload.Length} items.");
        await _trayCloudGrpcService.Onload(_currentContainer.GetLocker().LockerId, filesToOnload);
      }

      // Reached even when nothing was onloaded, so the sync setting changes whenever the
      // connection check passes.
      _cloudFileEventsService.ConvertSyncSettingsToCloudAndLocally();
    }

    public async Task MakeOffloaded(FileExplorerItem[] items)
    {
      if (items == null)
        return;

      if (!await _connectivityClient.IsInternetConnectionAvailable(true))
      {
        _messageDialogService.ShowWarningMessage(Strings.CannotVerifyFileSyncStatus, string.Empty);
        return;
      }

      // At least one item's status must lie outside Constants.OperationsDenied before the offload
      // request is sent; the other items go along with it.
      if (items.Any(si => !Constants.OperationsDenied.Contains(si.SyncStatus)))
      {
        var filesToUpload = items.SelectToArray(ConvertFileExplorerItemToNLCloudFile);
        _logger.Info($"Initiating offload for {filesToUpload.Length} items.");
        await _trayCloudGrpcService.Offload(_currentContainer.GetLocker().LockerId, filesToUpload);
      }

      // Like the onload path, this runs even when no offload request was sent.
      _cloudFileEventsService.ConvertSyncSettingsToCloudOnly();
    }

    /// <summary>
    /// Shared by both methods. Name joins the item's relative path with its name and extension,
    /// Path carries the full item path, and Type distinguishes folders from local files.
    /// </summary>
    private static SimplifiedNLCloudFile ConvertFileExplorerItemToNLCloudFile(FileExplorerItem item) =>
      new SimplifiedNLCloudFile
      {
        Id = item.CloudId.ToStringOrNullIfEmpty(),
        Name = IO.PathCombine(item.RelativePath, item.NameWithExtension),
        Path = item.Item.Path,
        Status = item.SyncStatus,
        Type = item.IsFolder ? Data.Enums.CloudItemType.Folder : Data.Enums.CloudItemType.LocalFile
      };
  }
}
