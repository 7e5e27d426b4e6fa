/*
 * Migrates a V1 locker's contents through the native instance, passing a destination path, the
 * mounted container's decrypted path and the user's cloud private key. Rather than throwing, it
 * returns a failed Result for a missing unlocked instance, an unmounted locker, a failed key
 * lookup and any caught exception. Inside the try, the key is decoded from Base64 into a local
 * array and used for the blocking native call on a thread-pool thread. The finally block then
 * zeroes it however the try exits.
 */
using System;
using System.Threading.Tasks;
using Melranex.SecureData;
using EvriLix.Cloud.CloudKeys.Contracts;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Core.Contracts.FileSystem;
using EvriLix.Core.Functional;
using EvriLix.Data.Contracts;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    public class V1LockersMigrationHandler
    {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly ICloudKeysRetriever _cloudKeysRetriever;
        private readonly ILockerMountInfoManager _lockerMountInfoManager;
        private readonly INLCoreLoggerInitializer _ralveRiaLoggerInitializer;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public V1LockersMigrationHandler(INLCoreInitializer ralveRiaInitializer,
            ICloudKeysRetriever cloudKeysRetriever,
            ILockerMountInfoManager lockerMountInfoManager,
            INLCoreLoggerInitializer ralveRiaLoggerInitializer,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _ralveRiaInitializer = ralveRiaInitializer;
            _cloudKeysRetriever = cloudKeysRetriever;
            _lockerMountInfoManager = lockerMountInfoManager;
            _ralveRiaLoggerInitializer = ralveRiaLoggerInitializer;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        public async Task<Result> MigrateV1Locker(Locker locker, string filesDestinationPath)
        {
            if (_ralveRiaInitializer.UnlockedInstance is null)
            {
                return Result.Fail("Cloud not initialized");
            }

            if (!_lockerMountInfoManager.IsMounted(locker.Path, out ILockerContainer container))
            {
                return Result.Fail("Unable to start V1 migration - locker is not mounted.");
            }

            // Declared outside the try so the finally block can zero it; it stays null if the
            // method returns before decoding.
            byte[] privateKey = null;

            try
            {
                _logger.Debug($"[ralveria] Exporting V1 locker's `{locker.LockerId}` contents.", MelranexLoggerScope.FileProtect);

                var cloudKeysResult = await _cloudKeysRetriever.GetKeys();
                var cloudKeys = cloudKeysResult.Value;
                if (cloudKeys is null)
                {
                    // The key lookup's own failed result is returned unchanged.
                    return cloudKeysResult;
                }

                // A malformed Base64 key throws FormatException, which the general catch below
                // turns into a failed Result.
                privateKey = Convert.FromBase64String(cloudKeys.PrivateKey);

                var locationFilesList = await Task.Run(() =>
                {
                    return _ralveRiaInitializer.UnlockedInstance.LockerMigrateV1(locker.LockerId.ToString(),
                        privateKey, filesDestinationPath, container.DecryptedPath);
                });

                if (locationFilesList.Error.IsErrorState())
                {
                    _ralveRiaErrorReporter.ReportError(locationFilesList.Error);
                }

                // A native error is reported and still handed back through ToResult; no exception
                // is raised for it.
                return locationFilesList.Error.ToResult();
            }
            catch (RalveRiaGeneralException ex)
            {
                _logger.Error("Unable to migrate V1 locker.", ex, MelranexLoggerScope.FileProtect);
                // Each failure is logged twice: once to the application logger and once to the
                // logger the native layer provides.
                _ralveRiaLoggerInitializer.GetLogger().Error("Unable to migrate V1 locker.", ex);
                _ralveRiaErrorReporter.ReportError(ex);
                return Result.Fail(ex.Message, ex.ErrorCode);
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to migrate V1 locker.", ex, MelranexLoggerScope.FileProtect);
                _ralveRiaLoggerInitializer.GetLogger().Error("Unable to migrate V1 locker.", ex);
                _ralveRiaErrorReporter.ReportError(ex);
                return Result.Fail(ex.Message);
            }
            finally
            {
                SecureByteArray.Zero(privateKey);
            }
        }
    }
}
