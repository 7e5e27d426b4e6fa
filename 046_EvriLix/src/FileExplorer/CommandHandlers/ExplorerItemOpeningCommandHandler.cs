/*
 * Opens explorer items. Files are launched through the process start service, and plain folders
 * are navigated into. Locker folders go to an initialization command, and cloud-only files are
 * downloaded right away or after a confirmation dialog, depending on a user setting. Both public
 * open methods go through the private OpenFile, which sends an attempt to analytics and then
 * checks volume, sync status, existence and busy state in that order. It returns a
 * FileActionStatus. HandleOpenResult turns a Result from Open or NavigateTo into Success or Error
 * and sends the matching analytics event.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Application.Interfaces;
using EvriLix.Core.Analytics;
using EvriLix.Core.Contracts;
using EvriLix.Core.Exception;
using EvriLix.Core.Functional;
using EvriLix.Core.Extensions;
using EvriLix.Core.Helpers.ProcessStartService;
using EvriLix.Core.Settings;
using EvriLix.Core.Wrappers;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data;
using EvriLix.Data.Lockers;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.Data.Defaults;
using EvriLix.Data.Client.Enums;
using EvriLix.Data.Languages;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services.Messages;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileExplorer.CommandHandlers
{
  [AppScope]
  public class ExplorerItemOpeningCommandHandler : IExplorerItemOpeningCommandHandler
  {
    private readonly IMessageDialogService _messageDialogService;
    private readonly INavigator _navigator;
    private readonly IApplicationWindowManager _applicationWindowManager;
    private readonly IEventAggregator _eventAggregator;
    private readonly IProcessStartService _processStartService;
    private readonly ICurrentContainer _currentContainer;
    private readonly ILockerDialogService _lockerDialogService;
    private readonly IConnectivityClient _connectivityClient;
    private readonly IUserSettingsManager _userSettingsManager;
    private readonly IFileEventsWrapper _fileEventsWrapper;
    private readonly ICloudFileEventsService _cloudFileEventsService;
    private readonly ITrayCloudGrpcService _trayCloudGrpcService;
    private readonly IFileSystemManager _fileSystemManager;
    private readonly SystemBase.Abstract.IFileSystem _fileSystem;
    private readonly IMelranexLogger _logger;

    public ExplorerItemOpeningCommandHandler(
      IMessageDialogService messageDialogService,
      INavigator navigator,
      IApplicationWindowManager applicationWindowManager,
      IEventAggregator eventAggregator,
      IProcessStartService processStartService,
      ICurrentContainer currentContainer,
      ILockerDialogService lockerDialogService,
      IConnectivityClient connectivityClient,
      IUserSettingsManager userSettingsManager,
      IFileEventsWrapper fileEventsWrapper,
      ICloudFileEventsService cloudFileEventsService,
      ITrayCloudGrpcService trayCloudGrpcService,
      IFileSystemManager fileSystemManager,
      SystemBase.Abstract.IFileSystem fileSystem,
      IMelranexLogger logger)
    {
      _messageDialogService = messageDialogService;
      _navigator = navigator;
      _applicationWindowManager = applicationWindowManager;
      _eventAggregator = eventAggregator;
      _processStartService = processStartService;
      _currentContainer = currentContainer;
      _lockerDialogService = lockerDialogService;
      _connectivityClient = connectivityClient;
      _userSettingsManager = userSettingsManager;
      _fileEventsWrapper = fileEventsWrapper;
      _cloudFileEventsService = cloudFileEventsService;
      _trayCloudGrpcService = trayCloudGrpcService;
      _fileSystemManager = fileSystemManager;
      _fileSystem = fileSystem;
      _logger = logger;
    }

    public Task<FileActionStatus> OpenFile(FileExplorerItem explorerItem)
    {
      // A null item or missing Item returns NotFound before any analytics event is sent.
      if (explorerItem?.Item == null)
        return Task.FromResult(FileActionStatus.NotFound);

      return OpenFile(explorerItem, false);
    }

    public Task OpenFileWith(FileExplorerItem explorerItem)
    {
      if (explorerItem?.Item == null)
        return Task.CompletedTask;

      // The status from the shared open path is discarded here.
      return OpenFile(explorerItem, true);
    }

    /// <summary>
    /// Navigates to the item's parent, then marks the item selected and publishes a message that
    /// turns search mode off.
    /// </summary>
    public async Task ShowInFolder(FileExplorerItem explorerItem)
    {
      if (explorerItem?.Item?.Parent == null)
        return;

      _navigator.Navigate(explorerItem.Item.Parent as Folder);

      explorerItem.IsSelected = true;
      await _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(false));
    }

    /// <summary>
    /// Cloud-only items branch off before the Exists check, so that check never reports them as
    /// NotFound. An item being renamed or deleted gets InsufficientRights, not an attempt to open
    /// it.
    /// </summary>
    private async Task<FileActionStatus> OpenFile(FileExplorerItem explorerItem, bool isOpenWith)
    {
      var currentLocker = _currentContainer.GetLocker();
      var fileStructureItem = _fileSystemManager.GetAnalyticsFileStructure(explorerItem.Item);
      _fileEventsWrapper.SendOpenFileAttemptToAnalytics(currentLocker, fileStructureItem);

      if (_currentContainer.HasValue && !_fileSystem.IsFilePathValidForItsVolume(explorerItem.Item.Path, _currentContainer.Value.DecryptedPath))
      {
        await _eventAggregator.PublishOnUIThreadAsync(new OperationVolumeDoesNotExistMessage());
        _fileEventsWrapper.SendOpenFileAppFailureToAnalytics(currentLocker, fileStructureItem);
        return FileActionStatus.BlockedByMissingVolume;
      }

      // Folders also take this branch when cloud-only; EnterOffloaded navigates into them without
      // checking the connection.
      if (explorerItem.SyncStatus == Data.Enums.FileStatus.CloudOnly)
        return await EnterOffloaded(explorerItem, isOpenWith, currentLocker, fileStructureItem);

      if (!explorerItem.Item.Exists())
      {
        _fileEventsWrapper.SendOpenFileAppFailureToAnalytics(currentLocker, fileStructureItem);

        return FileActionStatus.NotFound;
      }

      if (explorerItem.Renaming || explorerItem.IsDeleteInProgress)
      {
        _fileEventsWrapper.SendOpenFileAppFailureToAnalytics(currentLocker, fileStructureItem);

        return FileActionStatus.InsufficientRights;
      }

      var result = explorerItem.Item.IsContainer
        ? await NavigateTo((Folder)explorerItem.Item)
        : Open(explorerItem.Item.Path, isOpenWith);

      return HandleOpenResult(result, fileStructureItem, currentLocker);
    }

    /// <summary>
    /// Offline, a cloud-only file shows a warning and records a failure event but still returns
    /// Success. Online, a message carrying the path and the open-with flag is published on a
    /// background thread before the download is requested.
    /// </summary>
    private async Task<FileActionStatus> EnterOffloaded(FileExplorerItem explorerItem, bool isOpenWith, Locker currentLocker, AnalyticsFileStructureItem fileStructureItem)
    {
      if (explorerItem.Item.IsContainer)
      {
        var result = await NavigateTo((Folder)explorerItem.Item);

        return HandleOpenResult(result, fileStructureItem, currentLocker);
      }

      if (!await _connectivityClient.IsInternetConnectionAvailable(false))
      {
        _messageDialogService.ShowWarningMessage(Strings.CannotDownloadOffloadedFile, string.Empty);
        _fileEventsWrapper.SendOpenFileAppFailureToAnalytics(currentLocker, fileStructureItem);

        return FileActionStatus.Success;
      }

      await _eventAggregator.PublishOnBackgroundThreadAsync(new OpenFileAfterDownloadMessage(explorerItem.Item.Path, isOpenWith));

      // Unlike the items built by the onload/offload handler, these carry no Status or Type.
      SimplifiedNLCloudFile[] filesToDownload =
      {
        new SimplifiedNLCloudFile
          {
            Id = explorerItem.CloudId.ToStringOrNullIfEmpty(),
            Path = explorerItem.Item.Path,
            Name = IO.PathCombine(explorerItem.RelativePath, explorerItem.NameWithExtension)
          }
      };

      // With instant download on, the item is marked Onloading before the onload call, and the
      // sync setting switches to cloud-and-local; the dialog path below never switches that
      // setting.
      if (_userSettingsManager.GetDownloadOffloadedInstantly())
      {
        explorerItem.SyncStatus = Data.Enums.FileStatus.Onloading;
        await _trayCloudGrpcService.Onload(currentLocker.LockerId, filesToDownload);
        _cloudFileEventsService.ConvertSyncSettingsToCloudAndLocally();
        _fileEventsWrapper.SendOpenFileSuccessToAnalytics(currentLocker, fileStructureItem);

        return FileActionStatus.Success;
      }

      var dialogResult = await _lockerDialogService.ShowDownloadFilesDialog(currentLocker, filesToDownload);
      
      // Only Yes starts the download. Any other answer still records an open success and returns
      // Success.
      if (dialogResult == System.Windows.Forms.DialogResult.Yes)
      {
        explorerItem.SyncStatus = Data.Enums.FileStatus.Onloading;
        await _trayCloudGrpcService.Onload(currentLocker.LockerId, filesToDownload);
      }

      _fileEventsWrapper.SendOpenFileSuccessToAnalytics(currentLocker, fileStructureItem);

      return FileActionStatus.Success;
    }

    /// <summary>
    /// Maps a Result to Success or Error and sends the matching success or failure event.
    /// </summary>
    private FileActionStatus HandleOpenResult(Result result, AnalyticsFileStructureItem fileStructureItem, Locker currentLocker)
    {
      if (result.Success)
      {
        _fileEventsWrapper.SendOpenFileSuccessToAnalytics(currentLocker, fileStructureItem);
        return FileActionStatus.Success;
      }

      _fileEventsWrapper.SendOpenFileAppFailureToAnalytics(currentLocker, fileStructureItem);
      return FileActionStatus.Error;
    }

    private Result Open(string path, bool isOpenWith)
    {
      try
      {
        // Launches the file with the decrypted locker root as working directory; any exception
        // becomes an error dialog and a failed Result.
        // Open-with asks the shell for its program chooser instead of the default program.
        if (isOpenWith)
          _processStartService.StartProcess("rundll32.exe", _currentContainer.Value.DecryptedPath, $"shell32.dll,OpenAs_RunDLL {path}", true);
        else
          _processStartService.StartProcess(path, _currentContainer.Value.DecryptedPath, "", true);
        return Result.Ok();
      }
      catch (Exception e)
      {
        _messageDialogService.ShowErrorMessage($"Could not open selected item: {e.Message}");
        _logger.Error("Failed to open file", e);
        return Result.Fail("Failed to open file");
      }
    }

    /// <summary>
    /// A locker folder is not navigated into directly: an initialization action carrying its path
    /// is sent to the window manager. Only LockerCoreException is caught, so any other exception
    /// passes to the caller of OpenFile.
    /// </summary>
    private async Task<Result> NavigateTo(Folder folder)
    {
      try
      {
        if (folder.IsLocker)
        {
          var initializationAction = new LockerInitializationAction(Data.Enums.LockerAction.InitializeAndOpenUnavailableLocker, folder.Path);
          await _applicationWindowManager.ExecuteCommand(initializationAction);
        }
        else
        {
          // The search-mode message follows navigation, as in ShowInFolder.
          _navigator.Navigate(folder);
          await _eventAggregator.PublishOnUIThreadAsync(new SearchModeChangedMessage(false));
        }
        return Result.Ok();
      }
      catch (LockerCoreException e)
      {
        _logger.Error("Failed to navigate to file explorer folder", e);
        _messageDialogService.ShowErrorMessage($"Could not navigate to folder: {e.Message}");
        return Result.Fail("Could not navigate to folder");
      }
    }
  }
}
