/*
 * Creates a uniquely named "New folder" inside the folder the navigator is showing, and first
 * checks that the current container's volume still holds that path. An attempt is sent to
 * analytics for the current locker, followed by either a success or a failure event. Two messages
 * are published on the UI thread: one before the directory is created, asking for a rename of the
 * new path after a refresh, and one after it is created. An exception inside the try becomes an
 * error dialog, a failure event and a log entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Wrappers;
using EvriLix.FileSystem.Shared;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Contracts;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileExplorer.Messages;
using EvriLix.FileExplorer.ViewModels;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileExplorer.CommandHandlers
{
  [AppScope]
  public class ExplorerItemCreationCommandHandler : IExplorerItemCreationCommandHandler
  {
    private readonly IMessageDialogService _messageDialogService;
    private readonly ICurrentContainer _currentContainer;
    private readonly INavigator _navigator;
    private readonly IFileEventsWrapper _fileEventsWrapper;
    private readonly IEventAggregator _eventAggregator;
    private readonly SystemBase.Abstract.IFileSystem _fileSystem;
    private readonly IMelranexLogger _logger;

    public ExplorerItemCreationCommandHandler(
      IMessageDialogService messageDialogService,
      ICurrentContainer currentContainer,
      INavigator navigator,
      IFileEventsWrapper fileEventsWrapper,
      IEventAggregator eventAggregator,
      SystemBase.Abstract.IFileSystem fileSystem,
      IMelranexLogger logger)
    {
      _messageDialogService = messageDialogService;
      _currentContainer = currentContainer;
      _navigator = navigator;
      _fileEventsWrapper = fileEventsWrapper;
      _eventAggregator = eventAggregator;
      _fileSystem = fileSystem;
      _logger = logger;
    }

    public async Task CreateNewFolder(Guid lockerId, ICollection<FileExplorerItem> existingItems)
    {
      // Fetched outside the try so the catch can report the failure against the same locker.
      var locker = _currentContainer.GetLocker();
      _fileEventsWrapper.SendCreateFolderAttemptToAnalytics(locker);

      try
      {
        // The volume check runs only when the container has a value; with no container, creation
        // goes ahead unchecked. A failed check shows no dialog, only a published message and a
        // failure event.
        if (_currentContainer.HasValue && !_fileSystem.IsFilePathValidForItsVolume(_navigator.CurrentFolder.Path, _currentContainer.Value.DecryptedPath))
        {
          await _eventAggregator.PublishOnUIThreadAsync(new OperationVolumeDoesNotExistMessage());
          _fileEventsWrapper.SendCreateFolderAppFailureToAnalytics(locker);
          return;
        }

        // A null or empty collection becomes an empty array, so the unique-name resolution then
        // has no sibling paths to avoid.
        var existingPaths = existingItems?.Count > 0
          ? existingItems.Select(f => f.Item.Path).ToArray()
          : Array.Empty<string>();

        var defaultFolderPath = IO.PathCombine(_navigator.CurrentFolder.Path, "New folder");
        var newFolderPath = FileSystemManagerHelper.ResolveFolderUniquePath(defaultFolderPath, existingPaths);

        // Published before CreateDirectory, so the rename request for the resolved path goes out
        // before the folder exists. If creation then throws, this message has already been sent.
        await _eventAggregator.PublishOnUIThreadAsync(new FireRenameAfterRefreshMessage(lockerId, newFolderPath));

        _fileSystem.CreateDirectory(newFolderPath);

        await _eventAggregator.PublishOnUIThreadAsync(new NewFolderCreatedMessage());

        _fileEventsWrapper.SendCreateFolderSuccessToAnalytics(locker);
      }
      catch (Exception e)
      {
        _messageDialogService.ShowErrorMessage($"Could not create folder: {e.Message}");
        _fileEventsWrapper.SendCreateFolderAppFailureToAnalytics(locker);
        _logger.Error("Could not create folder", e);
      }
    }
  }
}
