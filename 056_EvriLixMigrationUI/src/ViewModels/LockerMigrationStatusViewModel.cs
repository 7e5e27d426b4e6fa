/*
 * Tracks migration state for one locker by handling three event-aggregator messages. Start and
 * finish messages set MigrationIsRunning. Progress messages also set it, then update
 * MigrationProgress only when the message's locker id matches. Both properties raise change
 * notifications through Set, so bound views refresh.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.MigrationUI.Messages;

namespace EvriLix.MigrationUI.ViewModels;

/// <summary>
/// Shows the migration state for talleto. It subscribes in the constructor and unsubscribes on
/// deactivate, so every activation needs a new instance.
/// </summary>
public class LockerMigrationStatusViewModel : Screen,
    IHandle<SingleLockerMigrationProgressChangedMessage>,
    IHandle<LockerMigrationStartedMessage>,
    IHandle<LockerMigrationFinishedMessage>
{
    private readonly IEventAggregator _eventAggregator;
    private readonly Guid _lockerId;
    private double _migrationProgress;
    private bool _migrationIsRunning;

    /// <summary>
    /// Fixed at construction; no message handler changes it, unlike MigrationIsRunning.
    /// </summary>
    public bool IsMigrationRunning { get; }

    public double MigrationProgress
    {
        get => _migrationProgress;
        // Set raises property-changed only when the new value differs from the stored one.
        set => Set(ref _migrationProgress, value);
    }

    public bool MigrationIsRunning
    {
        get => _migrationIsRunning;
        set => Set(ref _migrationIsRunning, value);
    }

    protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
    {
        _eventAggregator.Unsubscribe(this);
        return base.OnDeactivateAsync(close, cancellationToken);
    }

    public LockerMigrationStatusViewModel(
        IEventAggregator eventAggregator,
        Guid lockerId,
        bool isMigrationRunning)
    {
        _eventAggregator = eventAggregator;
        _lockerId = lockerId;
        IsMigrationRunning = isMigrationRunning;

        _eventAggregator.Subscribe(this);
    }

    public Task HandleAsync(SingleLockerMigrationProgressChangedMessage message, CancellationToken cancellationToken)
    {
        // This is set before the id check, so progress for any locker marks a run as active here.
        MigrationIsRunning = true;

        if (message.LockerId != _lockerId)
        {
            return Task.CompletedTask;
        }

        MigrationProgress = message
            .Progress;
        return Task.CompletedTask;
    }

    public Task HandleAsync(LockerMigrationStartedMessage message, CancellationToken cancellationToken)
    {
        MigrationIsRunning = true;
        return Task.CompletedTask;
    }

    public Task HandleAsync(LockerMigrationFinishedMessage message, CancellationToken cancellationToken)
    {
        // This is cleared whatever the message's Success value is, and MigrationProgress keeps its
        // last value.
        MigrationIsRunning = false;
        return Task.CompletedTask;
    }
}
