/*
 * Supplies the V3 debug menu as a fixed array of buttons, each with a label, a tooltip and an
 * async action bound to a private method. ButtonClicked runs whichever action it is given and
 * turns any exception into a logged warning plus an error message box. The actions tear down and
 * delete the sync root, copy local or remote exports to the clipboard as text, unregister all sync
 * roots, or open the tree-comparison and placeholder-corruption windows.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.FileSystem;
using EvriLix.Shared.Contracts.FileTreeManager;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Services.ExportedTreeCompare;
using EvriLix.UI.Core;
using EvriLix.UI.DebugHelpers.Views;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class V3DebugMenuViewModel : BaseViewModel
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ISyncRootManager _syncRootManager;
    private readonly IFileSystemExporter _fileSystemExporter;
    private readonly IFileTreeExporter _fileTreeExporter;
    private readonly IExceptionHandler<V3DebugMenuViewModel> _exceptionHandler;
    private readonly IExportedTreeComparer _comparer;
    private readonly IWindowShowingService _windowShowingService;
    private readonly CorruptPlaceholderViewModel _corruptPlaceholderViewModel;

    public V3DebugMenuViewModel(
        ISyncRootPathProvider pathProvider,
        ISyncRootManager syncRootManager,
        IExceptionHandler<V3DebugMenuViewModel> exceptionHandler,
        IFileSystemExporter fileSystemExporter,
        IFileTreeExporter fileTreeExporter,
        IExportedTreeComparer comparer,
        IWindowShowingService windowShowingService,
        CorruptPlaceholderViewModel corruptPlaceholderViewModel
    )
    {
        _pathProvider = pathProvider;
        _syncRootManager = syncRootManager;
        _exceptionHandler = exceptionHandler;
        _fileSystemExporter = fileSystemExporter;
        _fileTreeExporter = fileTreeExporter;
        _comparer = comparer;
        _windowShowingService = windowShowingService;
        _corruptPlaceholderViewModel = corruptPlaceholderViewModel;

        // Built once in the constructor. Every Action is a method group on this instance, so the
        // buttons can reach the injected services.
        Buttons = [
            new()
                {
                    Text = "Delete sync root",
                    Tooltip =
                        "Wipe entire sync root. Useful if you get errors about metadata or broken files. This also makes sure that the metadata saying it's a new version is gone.",
                    Action = DeleteSyncRootContent,
                },
            new()
                {
                    Text = "Export sync root",
                    Tooltip = "Export local files to json.",
                    Action = ExportSyncRoot
                },
            new()
                {
                    Text = "Export file tree",
                    Tooltip = "Export remote tree to json",
                    Action = ExportFileTree
                },
            new()
                {
                    Text = "Compare V3 and V4 trees",
                    Tooltip = "Paste V3 and V4 exported tree JSON in the dialog to see path differences (missing in V4, extra in V4), hash and type.",
                    Action = OpenCompareTreesDialog,
                },
            new()
                {
                    Text = "Unregister sync roots",
                    Tooltip = "Remove all NL sync roots",
                    Action = UnregisterSyncRoots
                },
            new()
                {
                    Text = "Corrupt placeholder",
                    Tooltip = "Opens a tool to corrupt or create corrupted V3 placeholder files. Useful for testing V3→V4 migration with pre-corrupted files.",
                    Action = CorruptPlaceholder
                },
        ];
    }

    public DebugMenuViewModel.ButtonModel[] Buttons { get; }

    /// <summary>
    /// The RelayCommand attribute generates a command around this method, and the bound action
    /// arrives as the command parameter.
    /// </summary>
    [RelayCommand]
    public async Task ButtonClicked(Func<Task> clickAction)
    {
        try
        {
            await clickAction();
        }
        catch (Exception ex)
        {
            // The full exception text, stack included, is shown so the failure can be read
            // directly from the dialog.
            _exceptionHandler.HandleAsWarning(ex, "Failed executing debug option.");
            System.Windows.MessageBox.Show(ex.ToString(), "Failed debug option", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    private async Task DeleteSyncRootContent()
    {
        // The sync root is disconnected and unregistered before its folder is deleted.
        await _syncRootManager.Disconnect();
        _syncRootManager.Unregister();

        var rootPath = _pathProvider.GetRootPath();
        var rootDirectory = new DirectoryInfo(rootPath);
        // A missing folder ends the action quietly after unregistering.
        if (!rootDirectory.Exists)
        {
            return;
        }

        // Recursive delete removes every file and subfolder under the root, along with the root
        // itself.
        rootDirectory.Delete(recursive: true);
    }

    private async Task ExportSyncRoot()
    {
        // The export runs synchronously, and its result replaces the clipboard text.
        System.Windows.Clipboard.SetText(_fileSystemExporter.ExportSyncRoot());
    }

    private async Task ExportFileTree()
    {
        System.Windows.Clipboard.SetText(await _fileTreeExporter.Export());
    }

    private async Task UnregisterSyncRoots()
    {
        _syncRootManager.UnregisterAll();
        System.Windows.MessageBox.Show("Sync roots were unregistered.");
    }

    private Task OpenCompareTreesDialog()
    {
        // A new comparison view model is created on every open, so each dialog starts empty.
        _windowShowingService.ShowWindow<CompareExportedTreesView>(new CompareExportedTreesViewModel(_comparer));
        return Task.CompletedTask;
    }

    private Task CorruptPlaceholder()
    {
        // The same injected view model is reused, so its state carries over between openings.
        _windowShowingService.ShowWindow<CorruptPlaceholderView>(_corruptPlaceholderViewModel);
        return Task.CompletedTask;
    }
}
