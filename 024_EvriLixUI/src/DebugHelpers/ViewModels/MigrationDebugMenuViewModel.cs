/*
 * Builds the migration debug menu as three buttons. Each button pairs a label and tooltip with an
 * async action, and the view runs that action through the ButtonClicked command. ButtonClicked
 * awaits the action and turns any exception into a warning log plus an error dialog, so a failing
 * tool does not escape the command. The actions open the delay tool with the shared injected view
 * model, wipe the sync root after disconnecting and unregistering it, or open a tree-compare
 * dialog built around the injected comparer.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using JetBrains.Annotations;
using EvriLix.Shared.Contracts.CloudFilter;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.UI;
using EvriLix.Shared.Services.ExportedTreeCompare;
using EvriLix.UI.Core;
using EvriLix.UI.DebugHelpers.Views;
using System.Windows;

namespace EvriLix.UI.DebugHelpers.ViewModels;

public partial class MigrationDebugMenuViewModel : BaseViewModel
{
    private readonly ISyncRootPathProvider _pathProvider;
    private readonly ISyncRootManager _syncRootManager;
    private readonly IExceptionHandler<MigrationDebugMenuViewModel> _exceptionHandler;
    private readonly IExportedTreeComparer _comparer;
    private readonly IWindowShowingService _windowShowingService;
    private readonly DelayOperationsViewModel _delayOperationsViewModel;

    public MigrationDebugMenuViewModel(ISyncRootPathProvider pathProvider, ISyncRootManager syncRootManager, IExceptionHandler<MigrationDebugMenuViewModel> exceptionHandler, IExportedTreeComparer comparer, IWindowShowingService windowShowingService, DelayOperationsViewModel delayOperationsViewModel)
    {
        _pathProvider = pathProvider;
        _syncRootManager = syncRootManager;
        _exceptionHandler = exceptionHandler;
        _comparer = comparer;
        _windowShowingService = windowShowingService;
        _delayOperationsViewModel = delayOperationsViewModel;

        // Each Action is a method group converted to Func<Task>; the two window-opening methods
        // run synchronously and return an already-completed task to fit that shape.
        Buttons =
        [
            new DebugMenuViewModel.ButtonModel
            {
                Text = "Delay operations",
                Tooltip = "Opens a tool with sliders to add artificial delays at migration injection points. Useful for testing race conditions during migration.",
                Action = DelayOperations,
            },
            new DebugMenuViewModel.ButtonModel
            {
                Text = "Delete sync root",
                Tooltip = "Wipe entire sync root. Useful if you get errors about metadata or broken files. This also makes sure that the metadata saying it's a new version is gone.",
                Action = DeleteSyncRootContent
            },
            new DebugMenuViewModel.ButtonModel
            {
                Text = "Compare V3 and V4 trees",
                Tooltip = "Paste V3 and V4 exported tree JSON in the dialog to see path differences (missing in V4, extra in V4), hash and type.",
                Action = OpenCompareTreesDialog
            }
        ];
    }

    public DebugMenuViewModel.ButtonModel[] Buttons { get; }

    /// <summary>
    /// The RelayCommand attribute generates an async ButtonClickedCommand whose command parameter
    /// is the button's Func&lt;Task&gt;.
    /// </summary>
    [RelayCommand]
    [SuppressMessage("WpfAnalyzers.DependencyProperty", "WPF0020:Dependency property name incorrect", Justification = "This is a method called by the button via relay command")]
    [UsedImplicitly(Reason = "The method gets passed to the button as a Func<Task>")]
    public async Task ButtonClicked(Func<Task> clickAction)
    {
        // Every exception from the action is caught here. It is logged as a warning, then shown in
        // full, stack trace included, via ToString.
        try
        {
            await clickAction();
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsWarning(e, "Failed executing debug option.");
            MessageBox.Show(e.ToString(), "Failed debug option", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task DeleteSyncRootContent()
    {
        // Disconnect is awaited and Unregister called before any file is touched. If either
        // throws, nothing is deleted and ButtonClicked reports the error.
        await _syncRootManager.Disconnect();
        _syncRootManager.Unregister();

        var rootInfo = new DirectoryInfo(_pathProvider.GetRootPath());
        // A missing folder is not an error: disconnect and unregister have already run, so the
        // button still leaves the root unregistered.
        if (!rootInfo.Exists)
        {
            return;
        }

        // The recursive delete removes the folder and all its contents. An IO failure partway
        // through propagates to ButtonClicked.
        rootInfo.Delete(recursive: true);
    }

    private Task OpenCompareTreesDialog()
    {
        // A new compare view model is created on every click, so each dialog gets its own state.
        _windowShowingService.ShowWindow<CompareExportedTreesView>(new CompareExportedTreesViewModel(_comparer));
        return Task.CompletedTask;
    }

    private Task DelayOperations()
    {
        // The same injected instance is reused on every click, so whatever state it holds carries
        // over between openings.
        _windowShowingService.ShowWindow<DelayOperationsView>(_delayOperationsViewModel);
        return Task.CompletedTask;
    }
}
