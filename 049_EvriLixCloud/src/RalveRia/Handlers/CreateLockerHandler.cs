/*
 * Creates lockers through the native unlocked instance and turns each native LockerCreateRes into
 * a RalveRiaCreateLockerResult. A locker can be created from a local path, from a cloud name, or
 * from an existing Locker plus its container keys. Each public method first requires
 * UnlockedInstance to be set, then logs and runs the blocking native call on the thread pool. It
 * then hands the response and a locker path to MapResponse. On success MapResponse copies keys,
 * name, crypto version, ids, last-used time and the converted role. On error it logs a warning,
 * reports the native error under the caller's method name and returns a failed result with a
 * generated error.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ralveria_bridge;
using EvriLix.Cloud.RalveRia.Contracts;
using EvriLix.Cloud.RalveRia.Data.Converters.Interfaces;
using EvriLix.Cloud.RalveRia.Exceptions;
using EvriLix.Cloud.RalveRia.Handlers.Abstract;
using EvriLix.Cloud.RalveRia.Interfaces;
using EvriLix.Cloud.RalveRia.Utils.Interfaces;
using EvriLix.Core.Extensions;
using EvriLix.Data;
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.Cloud.RalveRia.Handlers
{
    internal class CreateLockerHandler : ICreateLockerHandler
    {
        #region Fields

        private readonly INLCoreInitializer _ralveRiaInitializer;
        private readonly IMelranexLogger _logger;
        private readonly INLCoreErrorHelper _ralveRiaErrorHelper;
        private readonly IRalveRiaDataConverter _ralveRiaDataConverter;
        private readonly ICloudPathHelper _cloudPathHelper;
        private readonly INLCoreErrorReporter _ralveRiaErrorReporter;

        #endregion

        #region Constructors

        public CreateLockerHandler(INLCoreInitializer ralveRiaInitializer,
            INLCoreErrorHelper ralveRiaErrorHelper,
            IRalveRiaDataConverter ralveRiaDataConverter,
            ICloudPathHelper cloudPathHelper,
            IMelranexLogger logger,
            INLCoreErrorReporter ralveRiaErrorReporter)
        {
            this._ralveRiaInitializer = ralveRiaInitializer;
            this._cloudPathHelper = cloudPathHelper;
            this._ralveRiaDataConverter = ralveRiaDataConverter;
            this._ralveRiaErrorHelper = ralveRiaErrorHelper;
            this._logger = logger;
            this._ralveRiaErrorReporter = ralveRiaErrorReporter;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The result's LockerPath is the caller's lockerPath exactly as given, while the native
        /// call receives only the name that GetUnextendedName extracts from it.
        /// </summary>
        public async Task<RalveRiaCreateLockerResult> CreateLocalLocker(string lockerPath)
        {
            // All three entry points fail fast with RalveRiaNotInitializedException when no
            // unlocked instance exists, so nothing is logged or sent to the native layer.
            if (this._ralveRiaInitializer.UnlockedInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            var lockerName = LockerContainerPath.GetUnextendedName(lockerPath);
            this._logger.Info($"[ralveria] Creating local locker `{lockerName}`.");

            // Task.Run moves the blocking native call off the caller's thread; local creation
            // passes false as the third argument where both cloud paths of creation by name pass
            // true.
            var ralveRiaResponse = await Task.Run(() =>
                this._ralveRiaInitializer.UnlockedInstance.LockerCreate(lockerName, StringExtensions.ToVersionMajor("3.0.0"), false, 1));

            return MapResponse(ralveRiaResponse, lockerPath);
        }

        public async Task<RalveRiaCreateLockerResult> CreateCloudLocker(string lockerName)
        {
            if (this._ralveRiaInitializer.UnlockedInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            this._logger.Info($"[ralveria] Creating cloud locker `{lockerName}`.");

            var ralveRiaResponse = await Task.Run(() =>
                this._ralveRiaInitializer.UnlockedInstance.LockerCreate(lockerName, StringExtensions.ToVersionMajor("3.0.0"), true, 1));

            // The cloud path is derived from the Locker returned by the native call before
            // mapping, so unlike the local case the caller supplies no path.
            return MapResponse(ralveRiaResponse, _cloudPathHelper.CreateCloudLockerPath(ralveRiaResponse.Locker));
        }

        public async Task<RalveRiaCreateLockerResult> CreateCloudLocker(Locker locker, ContainerKeys keys)
        {
            if (this._ralveRiaInitializer.UnlockedInstance == null)
            {
                throw new RalveRiaNotInitializedException();
            }

            var lockerName = locker.GetNameFromPath();
            this._logger.Info($"[ralveria] Creating cloud locker `{lockerName}` from locker `{locker.LockerId}`.");

            // The new cloud locker reuses the existing locker's id, name and cloud crypto version
            // plus the supplied encryption, signing and volume keys, instead of leaving them to
            // the native layer.
            var properties = new LockerProperties(locker.LockerId.ToString(), lockerName, true, locker.CloudCryptoVersion,
                keys.EncryptionSecretKey, keys.SigningSecretKey, keys.VolumeKey);
            var ralveRiaResponse = await Task.Run(() =>
                this._ralveRiaInitializer.UnlockedInstance.LockerCreateFromProperties(properties));

            return MapResponse(ralveRiaResponse, locker.Path);
        }

        #endregion

        #region HelperMethods

        /// <summary>
        /// The compiler fills methodName with the calling member's name, for example
        /// CreateLocalLocker or CreateCloudLocker, so a reported error shows which entry point
        /// failed; both CreateCloudLocker overloads report the same name.
        /// </summary>
        private RalveRiaCreateLockerResult MapResponse(LockerCreateRes ralveRiaResult, string lockerPath, [CallerMemberName] string methodName = "")
        {
            // Only a null Error counts as success, and every returned field is then read from the
            // response's Locker, its Properties and its VaultsItem.
            if (ralveRiaResult.Error == null)
            {
                return new RalveRiaCreateLockerResult
                {
                    Success = ralveRiaResult.Error == null,
                    ContainerEncryptionSecretKey = ralveRiaResult.Locker.Properties.ContainerEncryptionSecretKey,
                    Name = ralveRiaResult.Locker.Properties.Name,
                    ContainerSigningSecretKey = ralveRiaResult.Locker.Properties.ContainerSingingSecretKey,
                    CryptoVersion = ralveRiaResult.Locker.Properties.CryptoVersion,
                    IsRemoteLocker = ralveRiaResult.Locker.Properties.RemoteLocker,
                    ItemId = ralveRiaResult.Locker.Properties.ItemId,
                    LastUsedAt = ralveRiaResult.Locker.VaultsItem.LastUsedAt,
                    LockerPath = lockerPath,
                    Permission = this._ralveRiaDataConverter.ConvertRoleToAclEnum(ralveRiaResult.Locker.Role),
                    VolumeKey = ralveRiaResult.Locker.Properties.VolumeKey
                };
            }

            this._logger.Warning($"RalveRia error while creating locker, code {ralveRiaResult.Error.Code}, message: {ralveRiaResult.Error.Message}");
            _ralveRiaErrorReporter.ReportError(ralveRiaResult.Error, methodName);
            // The failed result sets only Success and Error; key, name, id and path fields keep
            // their defaults, so callers must check Success before reading them.
            return new RalveRiaCreateLockerResult()
            {
                Success = false,
                Error = this._ralveRiaErrorHelper.GenerateRalveRiaError(ralveRiaResult.Error.Code)

            };
        }

        #endregion

    }
}
