/*
 * Starts thumbnail migration in the background. Every ten minutes it checks a feature flag. It
 * goes on only when the flag is on, no migration is running, the user's key pair is unlocked and
 * no jobs are active. It then loads the lockers that still have legacy thumbnail metadata and
 * hands them to the migration service. IsRunning is set around the call. Disposing the instance
 * ends both subscriptions.
 */
using FeatureConfig.Abstractions;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using ObservableCollections;
using R3;
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;

namespace EvriLix.Thumbnails;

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

        // Starts at zero, so before the first job-count change the starter treats the job list as
        // empty.
        var currentJobCountSubject = new BehaviorSubject<int>(0);
        // With notifyCurrentCount false only later changes are pushed, which is why the subject
        // needs its own starting value.
        _subscriptions.Add(jobsReader.ActiveJobs.ObserveCountChanged(notifyCurrentCount: false).Subscribe(x =>
        {
            currentJobCountSubject.OnNext(x);
        }));

        _subscriptions.Add(Observable
            .Interval(TimeSpan.FromMinutes(10), timeProviderSource.Default)
            .SelectAwait(async (_, ct) => await featureConfig.IsThumbnailMigrationEnabled(ct), AwaitOperation.Switch, false, false, -1)
            .Where(isMigrationEnabled =>
                isMigrationEnabled &&
                !IsRunning &&
                userKeyPairManager.IsKeyPairUnlocked())
            .WithLatestFrom(
                currentJobCountSubject,
                (_, jobsCount) => jobsCount)
            .Where(jobsCount => jobsCount == 0)
            .SelectAwait(async (_, ct) => await InitiateMigration(ct), AwaitOperation.Switch, false, false, -1)
            .SubscribeHandled(exceptionHandler));
    }

    public bool IsRunning { get; private set; }

    private async ValueTask InitiateMigration(CancellationToken cancellationToken)
    {
        // Only lockers that still carry legacy thumbnails metadata are kept; this is the metadata
        // the per-locker migrator later reads without a null check.
        var lockers = (await _lockerRepository.GetLockers(false))
            .Where(l => l.ThumbnailsMetadata != null)
            .ToArray();

        if (lockers.Length == 0)
        {
            _logger.LogInformation("No lockers with old thumbnails found.");
            return;
        }

        if (cancellationToken.IsCancellationRequested)
        {
            // Migration was cancelled just as we were about to start it
            return;
        }

        // Set only after lockers are found, so an empty check never marks the starter as running.
        IsRunning = true;
        _logger.LogInformation("Thumbnails migration started.");

        await _thumbnailMigrationService.MigrateThumbnails(lockers, cancellationToken);

        _logger.LogInformation("Thumbnails migration ended.");
        IsRunning = false;
    }

    public void Dispose()
        => _subscriptions.Dispose();
}
