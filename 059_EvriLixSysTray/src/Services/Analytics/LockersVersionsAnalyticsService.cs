/*
 * Decrypts each locker's container keys and counts lockers per config major version. The counts
 * are sent as one dictionary through the cloud locker events service. Decryption for all eligible
 * items runs concurrently and is awaited together. Results that failed or lack a config version or
 * shard URL are left out of the counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Topics.FileSystem.Cloud;
using EvriLix.Data.Config;
using EvriLix.Data.Models.Vault;
using EvriLix.SysTray.Services.Analytics.Contracts;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Services.Analytics
{
    [AppScope(Scope.DEFAULT)]
    public class LockersVersionsAnalyticsService : ILockersVersionsAnalyticsService
    {
        private readonly IItemKeyService _itemKeyService;
        private readonly ICloudLockerEventsService _cloudLockerEventsService;

        public LockersVersionsAnalyticsService(IItemKeyService itemKeyService, ICloudLockerEventsService cloudLockerEventsService)
        {
            _itemKeyService = itemKeyService;
            _cloudLockerEventsService = cloudLockerEventsService;
        }

        public async Task SendCloudLockersVersions(VaultSharableItem[] items)
        {
            // An empty array sends nothing. A non-empty array whose items all fail decryption
            // still sends all-zero counts.
            if (items.Length == 0)
            {
                return;
            }

            // The buckets are pre-seeded, so all three versions appear in the event even when
            // their count is zero.
            Dictionary<string, int> lockerVersions = new Dictionary<string, int>()
            {
                {"v1", 0}, {"v2", 0}, {"v3", 0}
            };
            // Items without an active item key are skipped before decryption. The query is lazy,
            // so decryption only starts when Task.WhenAll enumerates it below.
            IEnumerable<Task<Result<ItemContainerKeys>>> decryptedLockerKeysTasks = items
                                                                                    .Where(i => i.ActiveItemKey is not null)
                                                                                    .Select(i => _itemKeyService.DecryptItem<ItemContainerKeys>(i));
            // A result is kept only if it succeeded and its value has a non-empty ConfigVersion
            // and ShardUrl.
            IEnumerable<Result<ItemContainerKeys>> validDecryptedLockerKeys = (await Task.WhenAll(decryptedLockerKeysTasks))
                                                                              .Where(r => r.Success && r.Value is not null &&
                                                                                          !string.IsNullOrEmpty(r.Value.ConfigVersion) &&
                                                                                          !string.IsNullOrEmpty(r.Value.ShardUrl));
            foreach (Result<ItemContainerKeys> result in validDecryptedLockerKeys)
            {
                // The bucket key is "v" plus the major number from ToVersionMajor. For example, a
                // major of 2 increments "v2".
                lockerVersions["v" + result.Value!.ConfigVersion!.ToVersionMajor()]++;
            }

            _cloudLockerEventsService.SendCloudLockersVersions(lockerVersions);
        }
    }
}
