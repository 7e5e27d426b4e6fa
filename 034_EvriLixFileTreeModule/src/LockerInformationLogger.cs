/*
 * Writes a summary of the user's cached lockers to the log: the locker count, then for each locker
 * its item count, the summed size of file-type items and how many have thumbnail metadata. It then
 * logs the used and limit cloud quota, and a quota failure is ignored.
 */
using Microsoft.Extensions.Logging;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;

namespace EvriLix.FileTreeModule;

internal class LockerInformationLogger(
    ILockersRepository lockersRepository,
    ILogger<LockerInformationLogger> logger,
    IQuotaProvider quotaProvider
)
    : ILockerInformationLogger
    {
        public async Task LogInformation(CancellationToken cancellationToken)
        {
            var lockers = lockersRepository.GetCachedLockers();
            logger.LogInformation(
                "The user has {LockerCount} locker(s)",
                lockers.Length);

            if (lockers.Length == 0)
            {
                return;
            }

            foreach(var locker in lockers)
            {
                var totalItemSize = 0L;
                var thumbnailCount = 0;
                // Only entries of type File add to the size and thumbnail counts; other types
                // count only toward the item total.
                var files = locker.Files.Where(f => f.Type == LockerItemType.File);

                foreach (var file in files)
                {
                    if (file.ThumbnailMetadata is not null)
                    {
                        thumbnailCount++;
                    }

                    totalItemSize += file.Size;
                }

                logger.LogInformation(
                    "Locker `{LockerId}` is storing {ItemCount} items. Tree size: {LockerTreeSize} B, Thumbnail count: {ThumbnailCount}.",
                    locker.Id,
                    locker.Files.Length - 1,
                    totalItemSize,
                    thumbnailCount);
            }

            try
            {
                // Uses CancellationToken.None, so the token passed in does not cancel the quota
                // request.
                var quota = await quotaProvider.GetQuota(CancellationToken.None);
                var formattedQuota = quota.Used.FormatAsBytesSizeFullRange() +
                                     " / " +
                                     quota.Limit.FormatAsBytesSizeFullRange();

                logger.LogInformation("Current cloud storage quota: {FormattedQuota}", formattedQuota);
            }
            catch (Exception)
            {
                // Do nothing if quota retrieval fails
            }
        }
    }
