/*
 * Upgrades a V2 locker to V3 through the native instance, using the user's cloud private key.
 * Failures come back as a Result rather than as exceptions. Unlike the V1 migration, no mount
 * check is made; the native call receives only the locker id and the key. The decoded key is
 * zeroed in the finally block once the try has been entered.
 */
using System;
using System.Threading.Tasks;
using Melranex.SecureData;
using EvriLix.Cloud.CloudKeys.Contracts;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    public class V2LockersMigrationHandler
    {
        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly ICloudKeysRetriever _cloudKeysRetriever;
        private readonly INLCoreLoggerInitializer _ralveRiaLoggerInitializer;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        public V2LockersMigrationHandler(INLCoreInitializer ralveRiaInitializer,
            ICloudKeysRetriever cloudKeysRetriever,
            INLCoreLoggerInitializer ralveRiaLoggerInitializer,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            _ralveRiaInitializer = ralveRiaInitializer;
            _cloudKeysRetriever = cloudKeysRetriever;
            _ralveRiaLoggerInitializer = ralveRiaLoggerInitializer;
            _logger = logger;
            _ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        public async Task<Result> MigrateV2Locker(Locker locker)
        {
            if (_ralveRiaInitializer.UnlockedInstance is null)
            {
                return Result.Fail("Cloud not initialized");
            }

            // Kept outside the try so finally can clear it even when the key decoding or the
            // native call throws.
            byte[] privateKey = null;

            try
            {
                _logger.Debug($"[ralveria] Migrating V2 locker `{locker.LockerId}`.", MelranexLoggerScope.FileProtect);

                var cloudKeysResult = await _cloudKeysRetriever.GetKeys();
                var cloudKeys = cloudKeysResult.Value;
                if (cloudKeys is null)
                {
                    // Returns the key lookup's failed result as is; the finally block still runs,
                    // with privateKey still null.
                    return cloudKeysResult;
                }

                privateKey = Convert.FromBase64String(cloudKeys.PrivateKey);

                var lockerMigrationResult = await Task.Run(() =>
                {
                    // Runs on a thread-pool thread; its exceptions surface at the await inside the
                    // try and reach the catch blocks below.
                    return _ralveRiaInitializer.UnlockedInstance.LockerMigrateV2ToV3(locker.LockerId.ToString(),
                        privateKey);
                });

                if (lockerMigrationResult.Error.IsErrorState())
                {
                    _ralveRiaErrorReporter.ReportError(lockerMigrationResult.Error);
                }

                // Native errors are reported and handed back through ToResult rather than thrown.
                return lockerMigrationResult.Error.ToResult();
            }
            catch (RalveRiaGeneralException ex)
            {
                _logger.Error("Unable to migrate V2 locker.", ex, MelranexLoggerScope.FileProtect);
                _ralveRiaLoggerInitializer.GetLogger().Error("Unable to migrate V2 locker.", ex);
                _ralveRiaErrorReporter.ReportError(ex);
                return Result.Fail(ex.Message, ex.ErrorCode);
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to migrate V2 locker.", ex, MelranexLoggerScope.FileProtect);
                _ralveRiaLoggerInitializer.GetLogger().Error("Unable to migrate V2 locker.", ex);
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
