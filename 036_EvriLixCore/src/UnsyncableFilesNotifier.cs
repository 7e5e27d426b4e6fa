using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using R3;
using ObservableCollections;

namespace EvriLix.Core;

/// <summary>
/// Publishes the "this device can't sync certain files" notification whenever a file is
/// added to or replaced in the unsyncable-files registry, and clears it once the registry
/// is empty.
/// </summary>
internal sealed class UnsyncableFilesNotifier : IUnsyncableFilesNotifier
{
    private readonly IUnsyncableFileRegistry _registry;
    private readonly IUserNotificationService _notificationService;
    private readonly ITimeProvidersSource _timeProvidersSource;
    private readonly IExceptionHandler<UnsyncableFilesNotifier> _exceptionHandler;
    private bool _started;

    public UnsyncableFilesNotifier(
        IUnsyncableFileRegistry registry,
        IUserNotificationService notificationService,
        ITimeProvidersSource timeProvidersSource,
        IExceptionHandler<UnsyncableFilesNotifier> exceptionHandler)
    {
        _registry = registry;
        _notificationService = notificationService;
        _timeProvidersSource = timeProvidersSource;
        _exceptionHandler = exceptionHandler;
    }

    public void Start()
    {
        // Idempotent — subsequent calls are no-ops.
        if (_started) return;
        // Set before subscribing, so a second call never adds duplicate subscriptions. The flag is
        // not guarded against concurrent calls.
        _started = true;
        // Any Add or Replace of a file entry publishes the blocked-sync
        // notification; an empty registry clears it.
        _registry.Files.ObserveAdd()
            .ObserveOn(_timeProvidersSource.Default)
            .SubscribeHandled(_ => PublishBlocked(), _exceptionHandler);

        // A replaced entry publishes again, so a changed file re-raises the notice even when the
        // count stays the same.
        _registry.Files.ObserveReplace()
            .ObserveOn(_timeProvidersSource.Default)
            .SubscribeHandled(_ => PublishBlocked(), _exceptionHandler);

        // Only a count of zero clears the category; removing some of several files leaves the
        // notice in place.
        _registry.Files.ObserveCountChanged()
            .Where(count => count == 0)
            .ObserveOn(_timeProvidersSource.Default)
            .SubscribeHandled(_ =>
            {
                _notificationService.ClearCategory(NotificationCategory.DeviceOwnership);
            }, _exceptionHandler);
    }

    private void PublishBlocked()
    {
        _notificationService.Publish(new FileSyncBlockedNotificationEvent());
    }
}
