/*
 * Feature flags. Each member carries its flag key as a Description attribute, so a member's name
 * and its key can differ freely.
 */
using System.ComponentModel;

namespace EvriLix.Data.Enums
{
    public enum DevCycleFeature
    {
        /// <summary>
        /// The key comes from the Description text, not from the member name: this member maps to
        /// "force-update".
        /// </summary>
        [Description("force-update")]
        UpdateDevCycleMandatoryShowAppEnabled,
        [Description("local-locker-convert")]
        ServerConvertLocalToCloudLockerEnabled,
        [Description("cloud-locker-convert")]
        ServerConvertCloudToLocalLockerEnabled,
        [Description("cloud-locker-share")]
        ServerCloudToCloudShareEnabled,
        [Description("b2b-to-b2c-share")]
        ServerCloudToCloudB2BShareEnabled,
        [Description("locker-version-migration")]
        ServerCloudVersionUpgradeFeature,
        [Description("windows-hello")]
        ClientWhelloEnabled,
        [Description("share-for-groups")]
        ServerCloudShareToGroupsEnabled,
        [Description("share-via-link")]
        ServerCloudShareViaLinkEnabled,
        [Description("share-facelift")]
        ServerCloudShareFaceliftEnabled,
        [Description("nps-form")]
        ClientNpsEnabled,
        [Description("trash-bin")]
        ClientTrashBinEnabled,
        [Description("extension-categories")]
        ClientExtensionCategories,
        [Description("notifications-facelift")]
        ClientNotificationsFaceliftEnabled,
        [Description("automatic-feedback")]
        ClientAutomaticFeedbackEnabled,
        [Description("role-change")]
        ClientRoleChangeEnabled,
        /// <summary>
        /// The 17 members have the implicit values 0 to 16. Inserting a member anywhere but the end
        /// shifts the values of all members after it.
        /// </summary>
        [Description("remove-local-lockers")]
        ClientRemoveLocalLockersEnabled,
    }
}
