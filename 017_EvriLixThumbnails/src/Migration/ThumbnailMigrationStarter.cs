/*
 * Schedules the thumbnail migration in the background. Every ten minutes a timer checks the
 * feature flag, that no migration is running, that the user's key pair is unlocked and that there
 * are no active jobs. Only if all pass does it start a migration over the lockers that still carry
 * old thumbnails metadata. Subscriptions live until Dispose.
 */
using FeatureConfig.Abstractions;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts.Authentication;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.JobsModule;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Contracts.VaultManager;
using EvriLix.Shared.Data;
using EvriLix.Shared;
using EvriLix.Thumbnails.Contracts;
using ObservableCollections;
using R3;

namespace EvriLix.Thumbnails.Migration;

internal sealed class ThumbnailMigrationStarter : IDisposable
{
    private readonly IThumbnailMigrationService _thumbnailMigrationService;
    private readonly ILogger<ThumbnailMigrationStarter> _logger;
    private readonly ILockersRepository _lockerRepository;
    private readonly IExceptionHandler<ThumbnailMigrationStarter> _exceptionHandler;
    private readonly CompositeDisposable _subscriptions = new();

    public ThumbnailMigrationStarter(
        ITimeProvidersSource timeProviderSource,
        IFeatureConfig featureConfig,
        IThumbnailMigrationService thumbnailMigrationService,
        ILockersRepository lockerRepository,
        IJobsReader jobsReader,
        ILogger<ThumbnailMigrationStarter> logger,
        IUserKeyPairManager userKeyPairManager,
        IExceptionHandler<ThumbnailMigrationStarter> exceptionHandler)
    {
        _thumbnailMigrationService = thumbnailMigrationService;
        _lockerRepository = lockerRepository;
        _exceptionHandler = exceptionHandler;
        _logger = logger;

        // Seeded with 0 because WithLatestFrom drops ticks until this source has emitted; without
        // a seed, no migration could start before the job count first changed.
        var currentJobCountSubject = new BehaviorSubject<int>(0);

        _subscriptions.Add(jobsReader.ActiveJobs.ObserveCountChanged()
            .Subscribe(x =>
            {
                currentJobCountSubject.OnNext(x);
            }));

        _subscriptions.Add(Observable.Interval(TimeSpan.FromMinutes(10), timeProviderSource.Default)
            .SelectAwait(async (_, ct) => await featureConfig.IsThumbnailMigrationEnabled(ct))
            .Where(isMigrationEnabled => isMigrationEnabled && !IsRunning && userKeyPairManager.IsKeyPairUnlocked())
            .WithLatestFrom(currentJobCountSubject, (_, jobsCount) => jobsCount)
            .Where(jobsCount => jobsCount == 0)
            .SelectAwait((_, ct) => InitiateMigration(ct))
            .SubscribeHandled(_exceptionHandler));
    }

    public bool IsRunning { get; private set; }

    private async ValueTask InitiateMigration(CancellationToken cancellationToken)
    {
        // readFromCache false gets current locker data, so lockers whose blob metadata was already
        // deleted are skipped.
        var lockers = (await _lockerRepository.GetLockers(readFromCache: false))
            .Where(l => l.ThumbnailsMetadata != null)
            .ToArray();

        if (lockers.Length == 0)
        {
            _logger.LogInformation("No lockers with old thumbnails found.");
            return;
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Set only after there is work to do, so an empty or cancelled check leaves the flag
        // unchanged.
        IsRunning = true;

        _logger.LogInformation("Thumbnails migration started.");

        await _thumbnailMigrationService.MigrateThumbnails(lockers, cancellationToken);

        _logger.LogInformation("Thumbnails migration ended.");

        IsRunning = false;
    }

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
