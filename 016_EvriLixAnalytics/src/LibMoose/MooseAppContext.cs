/*
 * Maps application state about the current locker and its cloud storage onto the analytics
 * library's current-state fields. Each field has a value setter, a meta setter that takes a
 * string, and a separate unsetter for the value and for the meta. All of them pass straight
 * through and keep no state in this class. Only the cloud crypto version has no meta members. Two
 * string value setters, for the storage location and the locker id, reject blank input before it
 * reaches the library.
 */
using EvriLix.Analytics.Enums;
using EvriLix.Analytics.Interfaces;
using EvriLix.Analytics.LibMoose;
// ReSharper disable All

namespace EvriLix.Analytics.LibMoose
{
    /// <summary>
    /// Wraps the moosedalneriocsharp setters and unsetters for the current-state part of the
    /// application config. Every member passes the library's return code through
    /// ResultHelper.ParseAnalyticsAppResult, so callers always get an AnalyticsAppResult rather
    /// than the raw code.
    /// </summary>
    public class MooseAppContext : IMooseAppContext
    {
        #region Setters

        public AnalyticsAppResult SetCloudCryptoVersion(int val)
        {
            // This setter lacks the Value suffix the other setters use, yet it writes the
            // cloudCryptoVersion value field. There is no matching meta setter.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudCryptoVersion_value(val));
        }

        public AnalyticsAppResult SetCloudStorageLocationValue(string val)
        {
            // Null, empty and whitespace-only strings, for example "   ", return Unknown at once.
            // The library setter is never called for them, and nothing is unset either.
            if (string.IsNullOrWhiteSpace(val))
            {
                // this value should not be empty or null
                return AnalyticsAppResult.Unknown;
            }

            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudStorageLocation_value(val));
        }

        public AnalyticsAppResult SetCloudStorageQuotaValue(int val)
        {
            // Quota and used storage are ints, so a count above int.MaxValue (2147483647) cannot
            // be passed unless the caller narrows it first.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudStorageQuota_value(val));
        }

        public AnalyticsAppResult SetCloudStorageStorageUsedValue(int val)
        {
            // The wrapper name says StorageUsed, but the library field it writes is
            // cloudStorageUsed. Its meta setter and unsetters follow the same mapping.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudStorageUsed_value(val));
        }

        public AnalyticsAppResult SetCloudSyncTypeValue(DalnerioCloudSyncType val)
        {
            // The library field written is cloudSync, not cloudSyncType. The enum value is handed
            // over unchanged.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudSync_value(val));
        }

        public AnalyticsAppResult SetConfigVersionValue(int val)
        {
            // configVersion and cryptoConfigVersion are separate fields from cloudCryptoVersion.
            // Each has its own value setter, meta setter and unsetters.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_configVersion_value(val));
        }

        public AnalyticsAppResult SetCryptoConfigVersionValue(int val)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cryptoConfigVersion_value(val));
        }

        public AnalyticsAppResult SetIsOwnedValue(bool val)
        {
            // Boolean values are passed unchanged. The meta for this field is set only through
            // SetIsOwnedMeta.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_isOwned_value(val));
        }

        public AnalyticsAppResult SetIsSharedLockerValue(bool val)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_isSharedLocker_value(val));
        }

        public AnalyticsAppResult SetLockerIdValue(string val)
        {
            // Same blank-string guard as the storage location setter: Unknown is returned and the
            // library is not called.
            if (string.IsNullOrWhiteSpace(val))
            {
                // this value should not be empty or null
                return AnalyticsAppResult.Unknown;
            }

            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerId_value(val));
        }

        public AnalyticsAppResult SetLockerItemsCountValue(int val)
        {
            // Item count and locker size are ints, with the same range limit as the storage quota.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerItemsCount_value(val));
        }

        public AnalyticsAppResult SetLockerSizeValue(int val)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerSize_value(val));
        }

        public AnalyticsAppResult SetLockerTypeValue(DalnerioLockerType val)
        {
            // The locker type enum is passed unchanged, so any value the enum variable holds
            // reaches the library.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerType_value(val));
        }

        #endregion

        #region Setters Metas

        /// <summary>
        /// Meta setters have no blank-string check, even for fields whose value setter has one. An
        /// empty or null meta string is passed to the library as given.
        /// </summary>
        public AnalyticsAppResult SetCloudStorageLocationMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudStorageLocation_meta(meta));
        }

        public AnalyticsAppResult SetCloudStorageQuotaMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudStorageQuota_meta(meta));
        }

        public AnalyticsAppResult SetCloudStorageStorageUsedMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudStorageUsed_meta(meta));
        }

        public AnalyticsAppResult SetCloudSyncTypeMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cloudSync_meta(meta));
        }

        public AnalyticsAppResult SetConfigVersionMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_configVersion_meta(meta));
        }

        public AnalyticsAppResult SetCryptoConfigVersionMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_cryptoConfigVersion_meta(meta));
        }

        public AnalyticsAppResult SetIsOwnedMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_isOwned_meta(meta));
        }

        public AnalyticsAppResult SetIsSharedLockerMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_isSharedLocker_meta(meta));
        }

        public AnalyticsAppResult SetLockerIdMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerId_meta(meta));
        }

        public AnalyticsAppResult SetLockerItemsCountMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerItemsCount_meta(meta));
        }

        public AnalyticsAppResult SetLockerSizeMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerSize_meta(meta));
        }

        public AnalyticsAppResult SetLockerTypeMeta(string meta)
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_set_applicationConfig_currentState_lockerType_meta(meta));
        }

        #endregion

        #region UnSetters

        /// <summary>
        /// This is the only unsetter in this region, and it has no meta counterpart. Every other
        /// field's value and meta unsetters are grouped in the region below.
        /// </summary>
        public AnalyticsAppResult UnSetCloudCryptoVersion()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudCryptoVersion_value());
        }

        #endregion

        #region UnSetters Metas

        /// <summary>
        /// Unsetters take no arguments. Each field's meta unsetter is listed just before its value
        /// unsetter. Neither one calls the other, so clearing a field fully needs both calls.
        /// </summary>
        public AnalyticsAppResult UnSetCloudStorageLocationMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudStorageLocation_meta());
        }

        public AnalyticsAppResult UnSetCloudStorageLocationValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudStorageLocation_value());
        }

        public AnalyticsAppResult UnSetCloudStorageQuotaMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudStorageQuota_meta());
        }

        public AnalyticsAppResult UnSetCloudStorageQuotaValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudStorageQuota_value());
        }

        public AnalyticsAppResult UnSetCloudStorageStorageUsedMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudStorageUsed_meta());
        }

        public AnalyticsAppResult UnSetCloudStorageStorageUsedValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudStorageUsed_value());
        }

        public AnalyticsAppResult UnSetCloudSyncTypeMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudSync_meta());
        }

        public AnalyticsAppResult UnSetCloudSyncTypeValue()
        {
            // Clears the cloudSync field that SetCloudSyncTypeValue writes.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cloudSync_value());
        }

        public AnalyticsAppResult UnSetConfigVersionMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_configVersion_meta());
        }

        public AnalyticsAppResult UnSetConfigVersionValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_configVersion_value());
        }

        public AnalyticsAppResult UnSetCryptoConfigVersionMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cryptoConfigVersion_meta());
        }

        public AnalyticsAppResult UnSetCryptoConfigVersionValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_cryptoConfigVersion_value());
        }

        public AnalyticsAppResult UnSetIsOwnedMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_isOwned_meta());
        }

        public AnalyticsAppResult UnSetIsOwnedValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_isOwned_value());
        }

        public AnalyticsAppResult UnSetIsSharedLockerMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_isSharedLocker_meta());
        }

        public AnalyticsAppResult UnSetIsSharedLockerValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_isSharedLocker_value());
        }

        public AnalyticsAppResult UnSetLockerIdMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerId_meta());
        }

        public AnalyticsAppResult UnSetLockerIdValue()
        {
            // This is the only way through this class to clear a locker id. Passing a blank string
            // to SetLockerIdValue returns Unknown without reaching the library.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerId_value());
        }

        public AnalyticsAppResult UnSetLockerItemsCountMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerItemsCount_meta());
        }

        public AnalyticsAppResult UnSetLockerItemsCountValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerItemsCount_value());
        }

        public AnalyticsAppResult UnSetLockerSizeMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerSize_meta());
        }

        public AnalyticsAppResult UnSetLockerSizeValue()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerSize_value());
        }

        public AnalyticsAppResult UnSetLockerTypeMeta()
        {
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerType_meta());
        }

        public AnalyticsAppResult UnSetLockerTypeValue()
        {
            // Last of the twelve meta and value unsetter pairs. Together with
            // UnSetCloudCryptoVersion they cover every field this class sets.
            return ResultHelper.ParseAnalyticsAppResult(moosedalneriocsharp.dalnerio_unset_applicationConfig_currentState_lockerType_value());
        }

        #endregion
    }
}
