/*
 * Shows a window listing held large-scale deletes and lets the user confirm or decline all of them
 * at once. After the first successful init, every change to the registry's held list is throttled
 * and rebuilt into a snapshot off the dispatcher, then applied on the dispatcher to the rows and
 * texts. Applying a snapshot opens the window when deletes appear and closes it when none remain.
 * A user-closed window declines everything held, while a close requested by this class or during
 * app shutdown does not. Logout clears the shown state and closes the window.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using Microsoft.Extensions.Logging;
using ObservableCollections;
using R3;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class LargeDeleteDialogViewModel(
    IDeleteConsentRegistry registry,
    IAppSettingsRepository appSettingsRepository,
    IMainThreadScheduler mainThreadScheduler,
    ITimeProvidersSource timeProvidersSource,
    IExceptionHandler<LargeDeleteDialogViewModel> exceptionHandler,
    ILogger<LargeDeleteDialogViewModel> logger) :
    BaseViewModel,
    INotificationHandler<InitChainFinishedMessage>,
    INotificationHandler<LogoutChainStartedMessage>
{
    /// <summary>
    /// Visible is capped at DisplayCap, while TotalHeld and NodesDestroyed cover every held
    /// large-scale delete.
    /// </summary>
    private record LargeDeleteSnapshot(IReadOnlyList<HeldDelete> Visible, int TotalHeld, int NodesDestroyed);

    private readonly ObservableList<LargeDeleteRowViewModel> _rows = [];

    /// <summary>
    /// The view over _rows is created on first access and reused afterwards.
    /// </summary>
    public INotifyCollectionChangedSynchronizedViewList<LargeDeleteRowViewModel> Rows => field ??= _rows.ToNotifyCollectionChanged();

    [ObservableProperty]
    public partial string HeadlineText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial int HiddenCount { get; set; }

    [ObservableProperty]
    public partial string FooterText { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool SkipFutureConfirmations { get; set; }

    public Task Handle(InitChainFinishedMessage notification, CancellationToken cancellationToken)
    {
        // Failed inits and repeat successes are ignored, so the subscription is made only once per
        // instance; nothing here resets _started.
        if (!notification.IsSuccessful || _started)
        {
            return Task.CompletedTask;
        }

        _started = true;

        // A burst of registry changes yields one snapshot per RebuildWindow. The snapshot is built
        // on the default time provider and applied on the dispatcher.
        registry.Held.ObserveChanged()
            .ObserveOn(timeProvidersSource.Default)
            .ThrottleLast(DeleteConsentDialogViewModel.RebuildWindow, timeProvidersSource.Default)
            .Select(_ => BuildSnapshot())
            .ObserveOn(timeProvidersSource.Dispatcher)
            .SubscribeHandled(Apply, exceptionHandler);

        return Task.CompletedTask;
    }

    public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
    {
        // Only the displayed state is reset; the registry subscription stays active.
        _rows.Clear();
        HeadlineText = string.Empty;
        HiddenCount = 0;
        FooterText = string.Empty;
        SkipFutureConfirmations = false;

        // Close marks the close as app-requested, so DialogClosed does not decline the held
        // deletes.
        if (_dialogOpen)
        {
            Close();
        }

        return Task.CompletedTask;
    }

    [RelayCommand]
    private async Task Confirm()
    {
        // The skip preference is saved before any delete is confirmed.
        if (SkipFutureConfirmations)
        {
            await appSettingsRepository.SetLargeDeleteConfirmationSkipped(true);
        }

        // Confirms what is held at click time, which can include deletes added after the last
        // snapshot was shown.
        foreach (var deleteId in HeldScaleQuestions())
        {
            registry.Confirm(deleteId);
        }
    }

    [RelayCommand]
    private void Decline()
    {
        foreach (var deleteId in HeldScaleQuestions())
        {
            registry.Decline(deleteId);
        }
    }

    /// <summary>
    /// Ids are collected into an array before the loops call back into the registry.
    /// </summary>
    private Guid[] HeldScaleQuestions() =>
        registry.HeldSnapshot()
            .Where(held => held.Question == HeldDeleteQuestion.LargeScale)
            .Select(held => held.Id)
            .ToArray();

    private bool _started;
    private bool _dialogOpen;
    private Window? _dialog;
    private bool _appRequestedClose;

    /// <summary>
    /// Runs from the window's Closed event. A close that did not come through Close() and did not
    /// happen during shutdown counts as declining.
    /// </summary>
    internal void DialogClosed()
    {
        _dialogOpen = false;
        _dialog = null;

        if (_appRequestedClose || AppLifecycleInformation.IsAppShutdownInProgress)
        {
            return;
        }

        Decline();
    }

    private LargeDeleteSnapshot BuildSnapshot()
    {
        var largeScale = registry.HeldSnapshot()
            .Where(held => held.Question == HeldDeleteQuestion.LargeScale)
            .OrderBy(held => held.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // If DisplayCap were 50 and 120 deletes were held, 50 rows are shown and HiddenCount
        // becomes 70.
        var visible = largeScale.Take(DeleteConsentDialogViewModel.DisplayCap).ToList();
        // The node total covers hidden entries too, not only the visible rows.
        var nodes = largeScale.Sum(held => held.NodesDestroyed);

        return new LargeDeleteSnapshot(visible, largeScale.Count, nodes);
    }

    private void Apply(LargeDeleteSnapshot snapshot)
    {
        _rows.Clear();
        _rows.AddRange(snapshot.Visible.Select(held => new LargeDeleteRowViewModel(held)));

        HeadlineText = string.Format(Resources.Translations.LargeDeleteDialogTitleFormat, snapshot.NodesDestroyed);
        // Clamped so that fewer held deletes than the cap gives 0 rather than a negative count.
        HiddenCount = Math.Max(0, snapshot.TotalHeld - DeleteConsentDialogViewModel.DisplayCap);
        FooterText = HiddenCount > 0
            ? string.Format(Resources.Translations.DeleteHiddenCountText, HiddenCount)
            : string.Empty;

        // The texts are refreshed first; with nothing held, the window is closed if open and never
        // opened.
        if (snapshot.TotalHeld == 0)
        {
            if (_dialogOpen)
            {
                Close();
            }

            return;
        }

        // An open window already shows the refreshed bound properties, so no second window is
        // created.
        if (_dialogOpen)
        {
            return;
        }

        logger.LogInformation("Showing large-delete dialog for {Roots} root(s), {Nodes} node(s)", snapshot.TotalHeld, snapshot.NodesDestroyed);

        Open();
    }

    private void Open()
    {
        // The flags are set before dispatching, so a later Apply sees the window as open even
        // before it is shown.
        _dialogOpen = true;
        _appRequestedClose = false;

        mainThreadScheduler.InvokeAsync(() =>
        {
            var dialog = new LargeDeleteDialogView { DataContext = this };
            dialog.Closed += (_, _) => DialogClosed();
            _dialog = dialog;
            dialog.Show();
            return dialog;
        });
    }

    private void Close()
    {
        _dialogOpen = false;
        _appRequestedClose = true;

        // The null-conditional call skips the close when no window has been assigned.
        mainThreadScheduler.InvokeAsync(() => _dialog?.Close());
    }
}

/// <summary>
/// Immutable row data copied from one HeldDelete.
/// </summary>
public class LargeDeleteRowViewModel
{
    public LargeDeleteRowViewModel(HeldDelete held)
    {
        Id = held.Id;
        Name = held.Name;
        IsDirectory = held.IsDirectory;
    }

    public Guid Id { get; }

    public string Name { get; }

    public bool IsDirectory { get; }
}
