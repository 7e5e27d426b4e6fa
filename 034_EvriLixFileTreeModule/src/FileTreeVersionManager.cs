/*
 * Keeps an in-memory map from locker id to the tree version last synced for that locker, and saves
 * it to a per-user file encrypted with the user's key pair. Init must run first, because it sets
 * the file path from the current user. SaveLastSyncedFileTreeVersions and
 * ReadLastSyncedTreeVersions throw on an unset path, and those errors are reported as warnings,
 * not rethrown. Saving rebuilds the map from the cached lockers before encrypting it. Reading
 * decrypts the file and replaces the map, which TryGetLastSyncedVersion then answers from. Cleanup
 * clears the path and the map.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Core;
using EvriLix.Shared.Data;
using Melranex.SecureData;

namespace EvriLix.FileTreeModule;

internal class FileTreeVersionManager(
    ISodium sodium,
    ILockersRepository lockersRepository,
    ILogger<FileTreeVersionManager> logger,
    IUserKeyPairManager userKeyPairManager,
    ICurrentUserProvider currentUserProvider,
    IFileOperationWrapper fileOperationWrapper,
    IExceptionHandler<FileTreeVersionManager> exceptionHandler
) : IFileTreeVersionManager
    {
        /// <summary>
        /// Replaced as a whole, never edited in place: by the save, by a successful read, and by
        /// Cleanup.
        /// </summary>
        private Dictionary<Guid, DateTimeOffset> _lastSyncedFileTreeVersions = [];
        private string? _filePath;

        public async Task SaveLastSyncedFileTreeVersions()
        {
            try
            {
                // Fails when Init has not run or Cleanup has cleared the path; the catch below
                // turns this into a warning.
                ArgumentException.ThrowIfNullOrEmpty(_filePath);

                var lockers = lockersRepository.GetCachedLockers();
                // The map is rebuilt from the repository cache and not from the last read. If two
                // lockers share an Id, ToDictionary throws before the assignment, and the old map
                // stays.
                _lastSyncedFileTreeVersions = lockers.ToDictionary(
                    k => k.Id,
                    v => v.TreeItem.ValueVersion);

                // The map above is already updated at this point, so a locked key pair still
                // changes what TryGetLastSyncedVersion returns, even though nothing is written.
                if (!userKeyPairManager.IsKeyPairInitialized())
                {
                    throw new InvalidOperationException("User key pair was locked when attempted to encrypt tree versions.");
                }

                var saveAsJson = await _lastSyncedFileTreeVersions.FromObjectToJson();
                var dataBytes = Encoding.UTF8.GetBytes(saveAsJson);
                // Only the public key is needed to encrypt, so saving does not check IsUnlocked.
                // Reading does check it, because it needs the secret key.
                var encryptedFileBytes = sodium.SealCurvedEncrypt(dataBytes, userKeyPairManager.KeyPair!.PublicKey);

                await fileOperationWrapper.WriteAllBytesAsync(_filePath, encryptedFileBytes);
            }
            catch (Exception e)
            {
                exceptionHandler.HandleAsWarning(e, "Failed saving locker tree version to file");
            }
        }

        /// <summary>
        /// Only answers from memory. If neither read nor save has run since Init or Cleanup, every
        /// lookup returns false.
        /// </summary>
        public bool TryGetLastSyncedVersion(
            Guid lockerId,
            [NotNullWhen(true)] out DateTimeOffset? lastSyncedVersion)
        {
            if (_lastSyncedFileTreeVersions.TryGetValue(lockerId, out var version))
            {
                lastSyncedVersion = version;
                return true;
            }

            lastSyncedVersion = null;
            return false;
        }

        public async Task ReadLastSyncedTreeVersions()
        {
            try
            {
                ArgumentException.ThrowIfNullOrEmpty(_filePath);

                // A missing file is normal on first use: the map stays as it is and nothing is
                // reported as a warning.
                if (!fileOperationWrapper.FileExists(_filePath))
                {
                    logger.LogInformation("Version cache file does not exist, early returning.");
                    return;
                }

                if (!userKeyPairManager.IsKeyPairInitialized() || !userKeyPairManager.KeyPair!.IsUnlocked())
                {
                    throw new InvalidOperationException("User key pair was locked when attempted item decryption.");
                }

                var encryptedFileBytes = await fileOperationWrapper.ReadAllBytesAsync(_filePath);
                // Decryption uses both the secret key and the public key. Failures from a wrong
                // key or a damaged file land in the catch, and the map is left unchanged.
                using var decryptedPayload = sodium.SealCurvedDecrypt(
                    encryptedFileBytes,
                    userKeyPairManager.KeyPair.Secret,
                    userKeyPairManager.KeyPair.PublicKey);

                using var valueBytes = decryptedPayload.GetSecureByteArray(true);
                var versions = await valueBytes.Buffer.FromJsonToObject<Dictionary<Guid, DateTimeOffset>>();

                // Set only after a full decrypt and deserialize, so a partial failure never leaves
                // a half-filled map.
                _lastSyncedFileTreeVersions = versions;

            }
            catch (Exception e)
            {
                exceptionHandler.HandleAsWarning(e, "Failed reading locker tree version from file");
            }
        }

        public void Init()
        {
            var currentUser = currentUserProvider.User;
            ArgumentNullException.ThrowIfNull(currentUser);
            // One file per user id under the app data folder, so different users on the same
            // machine keep separate version caches.
            _filePath = Path.Combine(
                AppConstants.APP_DATA_PATH,
                $"versions_{currentUser.Id}");
        }

        public void Cleanup()
        {
            _filePath = null;
            _lastSyncedFileTreeVersions = [];
        }
    }
