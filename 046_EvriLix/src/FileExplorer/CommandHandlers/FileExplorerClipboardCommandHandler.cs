using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Analytics;
using EvriLix.Data.Contracts;
using EvriLix.Data.Enums;
using EvriLix.FileExplorer.Clipboard.Abstract;
using EvriLix.FileExplorer.CommandHandlers.Abstract;
using EvriLix.FileSystem.Shared.Interfaces;
using EvriLix.FileSystem.Shared.Structure;
using EvriLix.Services;
using EvriLix.SystemBase.Utils;

namespace EvriLix.FileExplorer.CommandHandlers
{
  /// <summary>
  /// Cut and copy mark the explorer's items on the in-app clipboard; paste pastes them, or else
  /// imports the files that another program put on the system clipboard.
  /// </summary>
  [AppScope]
  public class FileExplorerClipboardCommandHandler : IFileExplorerClipboardCommandHandler
  {
    private readonly IFileClipboardService _fileClipboardService;
    private readonly IFileCopyPasteService _fileCopyPasteService;
    private readonly IWindowsClipboard _windowsClipboard;
    private readonly IFileImporterService _fileImporterService;
    private readonly IFileStructureItemFactory _fileStructureItemFactory;

    public FileExplorerClipboardCommandHandler(
      IFileClipboardService fileClipboardService,
      IFileCopyPasteService fileCopyPasteService,
      IWindowsClipboard windowsClipboard,
      IFileImporterService fileImporterService,
      IFileStructureItemFactory fileStructureItemFactory)
    {
      _fileClipboardService = fileClipboardService;
      _fileCopyPasteService = fileCopyPasteService;
      _windowsClipboard = windowsClipboard;
      _fileImporterService = fileImporterService;
      _fileStructureItemFactory = fileStructureItemFactory;
    }

    public Task Cut(FileStructureItem[] items, ILockerContainer lockerContainer) => Mark(items, FileCopyMoveAction.Move, lockerContainer);

    public Task Copy(FileStructureItem[] items, ILockerContainer lockerContainer) => Mark(items, FileCopyMoveAction.Copy, lockerContainer);

    public async Task Paste(Folder destinationFolder)
    {
      if (_fileCopyPasteService.CanPaste())
      {
        await _fileCopyPasteService.PasteFromClipboard(destinationFolder);
        return;
      }

      if (!_windowsClipboard.ContainsFileDropList())
        return;

      var action = _windowsClipboard.GetPreferredCopyMoveEffect() == CopyOrMoveEnum.Move ? FileCopyMoveAction.Move : FileCopyMoveAction.Copy;
      var sources = _windowsClipboard.GetFileDropList().Cast<string>().Select(path => _fileStructureItemFactory.Create(path)).ToArray();
      await _fileImporterService.ImportFiles(destinationFolder, sources, action, FileActionType.AddingFileAddButton);
    }

    /// <summary>
    /// A new cut or copy replaces whatever the in-app clipboard held.
    /// </summary>
    private Task Mark(FileStructureItem[] items, FileCopyMoveAction action, ILockerContainer lockerContainer)
    {
      _fileClipboardService.RemoveAll();
      _fileClipboardService.Add(items, action, lockerContainer);
      _fileClipboardService.ClipboardActionSource = lockerContainer;
      return Task.CompletedTask;
    }
  }
}
