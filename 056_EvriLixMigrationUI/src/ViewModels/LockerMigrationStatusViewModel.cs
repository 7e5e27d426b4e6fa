using System;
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
    /// This is fixed at construction. Only MigrationIsRunning follows later messages.
    /// </summary>
    public bool IsMigrationRunning { get; }

    public double MigrationProgress
    {
        get => _migrationProgress;
        set => Set(ref _migrationProgress, value);
    }

    public bool MigrationIsRunning
    {
        get => _migrationIsRunning;
        set => Set(ref _migrationIsRunning, value);
    }

    protected override void OnDeactivate(bool close)
    {
        _eventAggregator.Unsubscribe(this);
        base.OnDeactivate(close);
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

    public void Handle(SingleLockerMigrationProgressChangedMessage message)
    {
        // Progress for any locker marks the migration as running. This happens before the locker
        // id check.
        MigrationIsRunning = true;

        if (message.LockerId != _lockerId)
        {
            return;
        }

        // Only progress for this view's own locker moves its bar.
        MigrationProgress = message
            .Progress;
    }

    public void Handle(LockerMigrationStartedMessage message)
    {
        MigrationIsRunning = true;
    }

    public void Handle(LockerMigrationFinishedMessage message)
    {
        // The running flag clears whether or not the migration succeeded.
        MigrationIsRunning = false;
    }
}
