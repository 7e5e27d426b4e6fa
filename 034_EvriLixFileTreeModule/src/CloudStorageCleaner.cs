/*
 * Compares each cached locker's file tree with the objects actually held in cloud storage. Scan
 * checks three app settings and the quota-versus-tree size gap, then runs ScanLocker for up to
 * five lockers at once. Each ScanLocker call records files missing content and objects present
 * only in cloud storage into shared concurrent dictionaries, and may delete those extra objects.
 * Scan then reports both sets as info-level exceptions and turns off the scanning and cleanup
 * settings.
 */
using System.Collections.Concurrent;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using Microsoft.Extensions.Logging;
using System.Collections.Immutable;

namespace EvriLix.FileTreeModule;

public partial class CloudStorageCleaner : ICloudStorageCleaner
{
    /// <summary>
    /// This is 1,073,741,824 bytes (1 GiB), the minimum tree-versus-quota gap that triggers a scan
    /// when neither fix nor cleanup is enabled.
    /// </summary>
    private const int SCAN_THRESHOLD = 1024 * 1024 * 1024;

    private readonly ILockersRepository _lockersRepository;
    private readonly ICloudStorageService _cloudStorageService;
    private readonly IQuotaProvider _quotaProvider;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IAppSettingsRepository _appSettingsRepository;
    private readonly ILogger<CloudStorageCleaner> _logger;
    private readonly IExceptionHandler<CloudStorageCleaner> _exceptionHandler;

    /// <summary>
    /// Both maps are keyed by locker id and filled concurrently by ScanLocker. Each value is a set
    /// of object URLs.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, HashSet<Guid>> _lockersWithoutContent = new();
    private readonly ConcurrentDictionary<Guid, HashSet<Guid>> _lockersWithFilesOnlyInCs = new();

    /// <summary>
    /// Set only when the fix setting is enabled, to an immutable snapshot of the lockers found
    /// without content.
    /// </summary>
    public IDictionary<Guid, HashSet<Guid>> LockersWithoutContent { get; private set; } = new Dictionary<Guid, HashSet<Guid>>();
    public CloudStorageCleaner(
        ILockersRepository lockersRepository,
        ICloudStorageService cloudStorageService,
        IQuotaProvider quotaProvider,
        ICurrentUserProvider currentUserProvider,
        IAppSettingsRepository appSettingsRepository,
        ILogger<CloudStorageCleaner> logger,
        IExceptionHandler<CloudStorageCleaner> exceptionHandler)
    {
        _lockersRepository = lockersRepository;
        _cloudStorageService = cloudStorageService;
        _quotaProvider = quotaProvider;
        _currentUserProvider = currentUserProvider;
        _appSettingsRepository = appSettingsRepository;
        _logger = logger;
        _exceptionHandler = exceptionHandler;
    }

    public async Task Scan()
    {
        try
        {
            // Returns without doing anything when scanning, fix and cleanup are all disabled.
            if (!_appSettingsRepository.GetStorageScanningEnabled()
                && !_appSettingsRepository.GetStorageFixEnabled()
                && !_appSettingsRepository.GetStorageCleanupEnabled())
            {
                return;
            }

            var remoteQuota = await _quotaProvider.GetQuota();
            var allLockers = _lockersRepository.GetCachedLockers();
            // Only File items count toward the tree size. Directory entries are excluded.
            var treeSize = allLockers.Sum(locker => locker.Files.Where(f => f.Type == LockerItemType.File).Sum(f => f.Size));
            var cloudStorageSize = remoteQuota.Used;
            var sizeDifference = Math.Abs(treeSize - cloudStorageSize);

            _logger.LogInformation(
                "Difference between tree and cloud storage sizes is {Difference} B",
                sizeDifference);

            var needsCheck = _appSettingsRepository.GetStorageCleanupEnabled()
                || _appSettingsRepository.GetStorageFixEnabled();

            // Example: a tree of 5 GiB against 5.5 GiB used gives a 0.5 GiB gap. With only
            // scanning enabled, this returns early, and because the return happens before the
            // flags are disabled below, scanning stays enabled.
            if (sizeDifference < SCAN_THRESHOLD && !needsCheck)
            {
                return;
            }

            _logger.LogInformation(
                "Performing scan for {N} lockers, because used tree size is {Tree} B, vs CS {Cloud} B",
                allLockers.Length,
                treeSize,
                cloudStorageSize);

            // Uses -1 in the reports when there is no current user.
            var userId = _currentUserProvider.User?.Id ?? -1;

            // Caps concurrency at five lockers. Per-locker errors are handled inside ScanLocker,
            // so one failure does not end the loop.
            await Parallel.ForEachAsync(
                allLockers,
                new ParallelOptions { MaxDegreeOfParallelism = 5 },
                async (locker, ct) => await ScanLocker(locker, ct));

            if (_lockersWithoutContent.Any())
            {
                if (_appSettingsRepository.GetStorageFixEnabled())
                {
                    LockersWithoutContent = _lockersWithoutContent.ToImmutableDictionary();
                }

                Exception e = new FilesWithoutContentException(
                    _lockersWithoutContent.Keys.Count,
                    _lockersWithoutContent.Values.Sum(x => x.Count),
                    userId);

                // The exception returned by the helper replaces e before it is reported as info.
                e = ExceptionHelper.RethrowWithEmptyCallstack(e);

                _exceptionHandler.HandleAsInfo(e);
            }

            if (_lockersWithFilesOnlyInCs.Any())
            {
                Exception e = new FilesOnlyInCloudStorageException(
                    _lockersWithFilesOnlyInCs.Keys.Count,
                    _lockersWithFilesOnlyInCs.Values.Sum(x => x.Count),
                    userId);

                e = ExceptionHelper.RethrowWithEmptyCallstack(e);

                _exceptionHandler.HandleAsInfo(e);
            }

            // Only scanning and cleanup are switched off after a completed run. The fix setting is
            // left as it is.
            if (_appSettingsRepository.GetStorageScanningEnabled())
            {
                await _appSettingsRepository.DisableStorageScanning();
            }

            if (_appSettingsRepository.GetStorageCleanupEnabled())
            {
                await _appSettingsRepository.DisableStorageCleanup();
            }

            _logger.LogInformation("Cloud storage cleaner finished");
        }
        catch (Exception e)
        {
            _exceptionHandler.HandleAsError(e, "Uncaught exception during scanning");
        }
    }

    private async Task ScanLocker(Locker locker, CancellationToken ct)
    {
        try
        {
            // Expected objects are the URLs of File items plus the thumbnail URL of any item that
            // has thumbnail metadata.
            var filesInTree = locker.Files.Where(f => f.Type == LockerItemType.File).Select(f => f.Url.Value)
                    .Concat(locker.Files.Where(f => f.ThumbnailMetadata != null).Select(f => f.ThumbnailMetadata!.Url)).ToHashSet();

            if (locker.ThumbnailsMetadata != null)
            {
                filesInTree.Add(locker.ThumbnailsMetadata.Url);
            }

            var filesInCloudStorage = await _cloudStorageService.GetObjects(locker.Id, ct).ToHashSetAsync(cancellationToken: ct);

            // Example: tree {a,b,c} and cloud {b,c,d} give toDelete {d} and withoutContent {a}.
            var toDelete = filesInCloudStorage.Except(filesInTree).ToHashSet();
            var withoutContent = filesInTree.Except(filesInCloudStorage).ToHashSet();

            if (withoutContent.Count > 0)
            {
                // The sanity result is only logged. It does not change what is recorded.
                var sanity = await SanityCheck(withoutContent);

                _logger.LogInformation(
                    "Locker {LockerId} has {Count} files without content out of {Total}. Sample verification: {SanityCheck}",
                    locker.Id,
                    withoutContent.Count,
                    locker.Files.Length,
                    sanity);

                // TryAdd keeps the first set recorded for a given locker id.
                _lockersWithoutContent.TryAdd(locker.Id, withoutContent);
            }

            if (toDelete.Count == 0)
            {
                return;
            }

            _logger.LogInformation(
                "Locker {LockerId} has {Count} files only in Cloud Storage out of {Total}",
                locker.Id,
                toDelete.Count,
                filesInCloudStorage.Count);

            _lockersWithFilesOnlyInCs.TryAdd(locker.Id, toDelete);

            // Extra objects are recorded above whether or not cleanup is enabled. Deletion happens
            // only when it is.
            if (!_appSettingsRepository.GetStorageCleanupEnabled())
            {
                return;
            }

            _logger.LogInformation("Deleting {N} files", toDelete.Count);

            // Deletes in batches of 200. For example, 450 objects become batches of 200, 200 and
            // 50.
            foreach (var chunk in toDelete.Chunk(200))
            {
                await _cloudStorageService.DeleteFiles(chunk, ct);
            }
        }
        catch (Exception e)
        {
            // A failure in talleto is logged and does not stop the scan of the others.
            _exceptionHandler.HandleAsError(e, $"Failed to perform cleanup for locker {locker}");
        }
    }
}
