/*
 * Shows a window listing held deletes that wait on a Confirm question, fed by registry changes
 * after the first successful init. Changes are throttled on the default time provider and turned
 * into a snapshot that is filtered, sorted and capped. The snapshot is then applied on the
 * dispatcher. Apply rebuilds the rows, opens the window while anything is held and closes it when
 * nothing is. The user may confirm the checked rows or decline all of them. A close the app did
 * not request counts as declining all, and logout clears the state.
 */
using System.Diagnostics;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using EvriLix.Resources;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using ObservableCollections;
using R3;

namespace EvriLix.UI;

public partial class DeleteConsentDialogViewModel : BaseViewModel,
    INotificationHandler<InitChainFinishedMessage>,
    INotificationHandler<LogoutChainStartedMessage>
{
    /// <summary>
    /// ThrottleLast emits only the latest change after each 150 ms window, so a burst of registry
    /// changes yields one snapshot.
    /// </summary>
    internal static readonly TimeSpan RebuildWindow = TimeSpan.FromMilliseconds(150);

    /// <summary>
    /// Holds the checked state for each held delete; Rows is the bindable view over it.
    /// </summary>
    private readonly ObservableList<DeleteConsentRowViewModel> _rows = [];

    private readonly IDeleteConsentRegistry _registry;
    private readonly IMainThreadScheduler _mainThreadScheduler;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IExceptionHandler<DeleteConsentDialogViewModel> _exceptionHandler;
    private readonly ILogger<DeleteConsentDialogViewModel> _logger;
    /// <summary>
    /// Keeps repeated successful inits from adding a second subscription.
    /// </summary>
    private bool _started;
    /// <summary>
    /// Timestamp of the latest successful init; ReportShown measures elapsed time from it.
    /// </summary>
    private long _unlockedAtTimestamp;
    /// <summary>
    /// Set before the window exists, because creation is queued to the main thread, so a second
    /// Apply cannot open a duplicate.
    /// </summary>
    private bool _dialogOpen;
    private Window? _dialog;
    /// <summary>
    /// Tells DialogClosed whether the app closed the window (skip declining) or the user did
    /// (decline all).
    /// </summary>
    private bool _appRequestedClose;

    [ObservableProperty]
    private int _hiddenCount;

    [ObservableProperty]
    private string _footerText = string.Empty;

    /// <summary>
    /// Tri-state: false when none are checked, true when all are, null when mixed.
    /// </summary>
    [ObservableProperty]
    private bool? _allSelected = false;
    /// <summary>
    /// Re-entrancy guard between OnAllSelectedChanged and the row handlers.
    /// </summary>
    private bool _syncingSelection;

    public DeleteConsentDialogViewModel(
        IDeleteConsentRegistry registry,
        IMainThreadScheduler mainThreadScheduler,
        ITimeProvidersSource timeProvidersSource,
        IExceptionHandler<DeleteConsentDialogViewModel> exceptionHandler,
        ILogger<DeleteConsentDialogViewModel> logger)
    {
        _registry = registry;
        _mainThreadScheduler = mainThreadScheduler;
        _timeProvidersSource = timeProvidersSource;
        _exceptionHandler = exceptionHandler;
        _logger = logger;
        Rows = _rows.ToNotifyCollectionChanged();
    }

    public INotifyCollectionChangedSynchronizedViewList<DeleteConsentRowViewModel> Rows { get; }

    public Task Handle(InitChainFinishedMessage notification, CancellationToken cancellationToken)
    {
        if (!notification.IsSuccessful)
        {
            return Task.CompletedTask;
        }

        // Refreshed on every successful init, even after the subscription exists.
        _unlockedAtTimestamp = _timeProvidersSource.Default.GetTimestamp();

        if (_started)
        {
            return Task.CompletedTask;
        }

        _started = true;

        // Snapshots are built off the UI thread; only Apply runs on the dispatcher.
        _registry.Held
            .ObserveChanged()
            .ObserveOn(_timeProvidersSource.Default)
            .ThrottleLast(RebuildWindow, _timeProvidersSource.Default)
            .Select(_ => BuildSnapshot())
            .ObserveOn(_timeProvidersSource.Dispatcher)
            .SubscribeHandled(Apply, _exceptionHandler);

        return Task.CompletedTask;
    }

    public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
    {
        // Handlers are detached before clearing so the discarded rows no longer call back.
        foreach (var row in _rows)
        {
            row.PropertyChanged -= OnRowPropertyChanged;
        }

        _rows.Clear();
        HiddenCount = 0;
        FooterText = string.Empty;
        RefreshAllSelected();

        if (_dialogOpen)
        {
            // Goes through Close, which sets _appRequestedClose, so logout does not decline
            // anything.
            Close();
        }

        return Task.CompletedTask;
    }

    [RelayCommand(CanExecute = nameof(CanConfirmSelected))]
    private void ConfirmSelected()
    {
        // An array of the checked rows is taken first, and each one is confirmed by Id.
        var checkedIds = _rows.Where(row => row.IsChecked).ToArray();
        foreach (var row in checkedIds)
        {
            _registry.Confirm(row.Id);
        }
    }

    [RelayCommand]
    private void DeclineAll()
    {
        // Declines every held Confirm question in the registry, including those beyond DisplayCap
        // that have no row.
        var decline = HeldAbsences().ToArray();
        _logger.LogInformation("Keeping {Count} held delete(s) in the cloud", decline.Length);

        foreach (var inodeKey in decline)
        {
            _registry.Decline(inodeKey);
        }
    }

    /// <summary>
    /// Requeried through NotifyCanExecuteChanged whenever the checked state changes.
    /// </summary>
    private bool CanConfirmSelected() => _rows.Any(row => row.IsChecked);

    internal void DialogClosed()
    {
        _dialogOpen = false;
        _dialog = null;

        // Closes by the app and during shutdown leave the held deletes untouched.
        if (_appRequestedClose || AppLifecycleInformation.IsAppShutdownInProgress)
        {
            return;
        }

        DeclineAll();
    }

    private void OnRowPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (_syncingSelection || e.PropertyName != nameof(DeleteConsentRowViewModel.IsChecked))
        {
            return;
        }

        RefreshAllSelected();
    }

    private void RefreshAllSelected()
    {
        var checkedCount = _rows.Count(row => row.IsChecked);
        _syncingSelection = true;
        // Example: 3 rows with 2 checked gives null, 0 checked gives false, 3 gives true. Empty
        // rows give false. The guard stops OnAllSelectedChanged from pushing the value back into
        // the rows.
        AllSelected = checkedCount == 0 ? false : checkedCount == _rows.Count ? true : null;
        _syncingSelection = false;
        ConfirmSelectedCommand.NotifyCanExecuteChanged();
    }

    private void RebuildRows(IReadOnlyList<HeldDelete> visible)
    {
        // Preserve user selections across rebuilds.
        var checkedIds = _rows.Where(row => row.IsChecked).Select(row => row.Id).ToHashSet();

        foreach (var row in _rows)
        {
            row.PropertyChanged -= OnRowPropertyChanged;
        }

        _rows.Clear();
        _rows.AddRange(visible.Select(held => new DeleteConsentRowViewModel(held)
        {
            IsChecked = checkedIds.Contains(held.Id),
        }));

        foreach (var row in _rows)
        {
            row.PropertyChanged += OnRowPropertyChanged;
        }
    }

    private IEnumerable<Guid> HeldAbsences() => _registry
        .HeldSnapshot()
        .Where(held => held.Question == HeldDeleteQuestion.Confirm)
        .Select(held => held.Id);

    // Sorted by name and capped at DisplayCap so a bulk delete doesn't render
    // an unbounded modal.
    internal const int DisplayCap = 50;

    /// <summary>
    /// Example: 120 held Confirm items gives Visible 50, TotalHeld 120 and HiddenCount 70.
    /// </summary>
    private DeleteConsentSnapshot BuildSnapshot()
    {
        var ordered = _registry
            .HeldSnapshot()
            .Where(held => held.Question == HeldDeleteQuestion.Confirm)
            .OrderBy(held => held.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();
        return new DeleteConsentSnapshot(
            Visible: ordered.Take(DisplayCap).ToList(),
            TotalHeld: ordered.Count,
            NodesDestroyed: ordered.Sum(held => held.NodesDestroyed));
    }

    private void Apply(DeleteConsentSnapshot snapshot)
    {
        // The rows are rebuilt only when the visible Ids or their order differ, so unchanged rows
        // keep their instances.
        if (!snapshot.Visible.Select(held => held.Id).SequenceEqual(_rows.Select(row => row.Id)))
        {
            RebuildRows(snapshot.Visible);
        }

        HiddenCount = Math.Max(0, snapshot.TotalHeld - DisplayCap);
        // The localized format string receives the hidden count, e.g. 70.
        FooterText = HiddenCount > 0 ? string.Format(Translations.DeleteHiddenCountText, HiddenCount) : string.Empty;
        RefreshAllSelected();

        // Nothing left to decide, so the window closes without declining.
        if (snapshot.TotalHeld == 0)
        {
            if (_dialogOpen)
            {
                Close();
            }

            return;
        }

        // The window is already open; the bound Rows have been updated in place.
        if (_dialogOpen)
        {
            return;
        }

        _logger.LogInformation("Showing delete-consent dialog for {Count} held delete(s)", snapshot.TotalHeld);
        ReportShown(snapshot);
        Open();
    }

    private void ReportShown(DeleteConsentSnapshot snapshot)
    {
        var sinceUnlock = _timeProvidersSource.Default.GetElapsedTime(_unlockedAtTimestamp);
        // Shown events are reported through the exception handler as a warning carrying counts and
        // timings.
        _exceptionHandler.HandleAsWarning(new DeleteConsentShownException(
            snapshot.TotalHeld,
            snapshot.NodesDestroyed,
            ProcessUptime(),
            sinceUnlock));
    }

    private static TimeSpan ProcessUptime()
    {
        var uptime = DateTime.UtcNow - Process.GetCurrentProcess().StartTime.ToUniversalTime();
        // Clamped because a clock change can make the difference negative.
        return uptime < TimeSpan.Zero ? TimeSpan.Zero : uptime;
    }

    private void Open()
    {
        _dialogOpen = true;
        // Reset so that a user close of this new window declines.
        _appRequestedClose = false;

        _mainThreadScheduler.InvokeAsync(() =>
        {
            var window = new DeleteConsentDialogView { DataContext = this };
            // Every close, from either side, reaches DialogClosed.
            window.Closed += (_, _) => DialogClosed();
            _dialog = window;
            window.Show();
            return window;
        });
    }

    private void Close()
    {
        _dialogOpen = false;
        _appRequestedClose = true;

        // _dialog may still be null if the queued Open has not run yet.
        _mainThreadScheduler.InvokeAsync(() => _dialog?.Close());
    }

    partial void OnAllSelectedChanged(bool? value)
    {
        // Mixed (null) has no value to push to the rows, and guarded writes come from
        // RefreshAllSelected.
        if (_syncingSelection || !value.HasValue)
        {
            return;
        }

        _syncingSelection = true;
        foreach (var row in _rows)
        {
            row.IsChecked = value.Value;
        }

        _syncingSelection = false;
        ConfirmSelectedCommand.NotifyCanExecuteChanged();
    }

    private record DeleteConsentSnapshot(
        IReadOnlyList<HeldDelete> Visible,
        int TotalHeld,
        int NodesDestroyed);
}
