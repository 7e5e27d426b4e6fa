/*
 * Declares the contract for recording app-level analytics context: cloud storage location, quota
 * and usage, sync type, config and crypto config versions, ownership, and locker identity, size,
 * item count and type. Most fields come as a pair: a Meta setter taking a string and a Value
 * setter taking the field's own type, each with a parameterless UnSet counterpart. Every member
 * returns an AnalyticsAppResult, so callers can check the outcome of each field separately.
 */
using EvriLix.Analytics.Enums;

namespace EvriLix.Analytics.Interfaces
{
    /// <summary>
    /// Fields are set and cleared one at a time, with no bulk member, so clearing everything
    /// through this interface takes one UnSet call per field.
    /// </summary>
    public interface IMooseAppContext
    {
        /// <summary>
        /// Cloud crypto version is the only field here with a single setter instead of a Meta and
        /// Value pair, and UnSetCloudCryptoVersion clears it.
        /// </summary>
        AnalyticsAppResult SetCloudCryptoVersion(int val);
        AnalyticsAppResult SetCloudStorageLocationMeta(string meta);
        AnalyticsAppResult SetCloudStorageLocationValue(string val);
        AnalyticsAppResult SetCloudStorageQuotaMeta(string meta);
        /// <summary>
        /// Quota and used storage are passed as int, so any size handed in must fit in Int32 in
        /// whatever unit the caller uses.
        /// </summary>
        AnalyticsAppResult SetCloudStorageQuotaValue(int val);
        AnalyticsAppResult SetCloudStorageStorageUsedMeta(string meta);
        AnalyticsAppResult SetCloudStorageStorageUsedValue(int val);
        AnalyticsAppResult SetCloudSyncTypeMeta(string meta);
        /// <summary>
        /// The sync type is passed as a DalnerioCloudSyncType enum value rather than a raw string
        /// or number.
        /// </summary>
        AnalyticsAppResult SetCloudSyncTypeValue(DalnerioCloudSyncType val);
        AnalyticsAppResult SetConfigVersionMeta(string meta);
        AnalyticsAppResult SetConfigVersionValue(int val);
        AnalyticsAppResult SetCryptoConfigVersionMeta(string meta);
        AnalyticsAppResult SetCryptoConfigVersionValue(int val);
        AnalyticsAppResult SetIsOwnedMeta(string meta);
        AnalyticsAppResult SetIsOwnedValue(bool val);
        AnalyticsAppResult SetIsSharedLockerMeta(string meta);
        AnalyticsAppResult SetIsSharedLockerValue(bool val);
        AnalyticsAppResult SetLockerIdMeta(string meta);
        AnalyticsAppResult SetLockerIdValue(string val);
        AnalyticsAppResult SetLockerItemsCountMeta(string meta);
        AnalyticsAppResult SetLockerItemsCountValue(int val);
        AnalyticsAppResult SetLockerSizeMeta(string meta);
        AnalyticsAppResult SetLockerSizeValue(int val);
        AnalyticsAppResult SetLockerTypeMeta(string meta);
        AnalyticsAppResult SetLockerTypeValue(DalnerioLockerType val);
        /// <summary>
        /// The 25 UnSet members match the 25 setters above name for name and take no arguments.
        /// </summary>
        AnalyticsAppResult UnSetCloudCryptoVersion();
        AnalyticsAppResult UnSetCloudStorageLocationMeta();
        AnalyticsAppResult UnSetCloudStorageLocationValue();
        AnalyticsAppResult UnSetCloudStorageQuotaMeta();
        AnalyticsAppResult UnSetCloudStorageQuotaValue();
        AnalyticsAppResult UnSetCloudStorageStorageUsedMeta();
        AnalyticsAppResult UnSetCloudStorageStorageUsedValue();
        AnalyticsAppResult UnSetCloudSyncTypeMeta();
        AnalyticsAppResult UnSetCloudSyncTypeValue();
        AnalyticsAppResult UnSetConfigVersionMeta();
        AnalyticsAppResult UnSetConfigVersionValue();
        AnalyticsAppResult UnSetCryptoConfigVersionMeta();
        AnalyticsAppResult UnSetCryptoConfigVersionValue();
        AnalyticsAppResult UnSetIsOwnedMeta();
        AnalyticsAppResult UnSetIsOwnedValue();
        AnalyticsAppResult UnSetIsSharedLockerMeta();
        AnalyticsAppResult UnSetIsSharedLockerValue();
        AnalyticsAppResult UnSetLockerIdMeta();
        AnalyticsAppResult UnSetLockerIdValue();
        AnalyticsAppResult UnSetLockerItemsCountMeta();
        AnalyticsAppResult UnSetLockerItemsCountValue();
        AnalyticsAppResult UnSetLockerSizeMeta();
        AnalyticsAppResult UnSetLockerSizeValue();
        AnalyticsAppResult UnSetLockerTypeMeta();
        AnalyticsAppResult UnSetLockerTypeValue();
    }
}
