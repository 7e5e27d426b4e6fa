using System.ComponentModel;

namespace EvriLix.Data.Enums
{
    /// <summary>
    /// Feature flags; each Description holds the remote flag key, so renaming a member is safe but
    /// changing a Description changes the flag read.
    /// </summary>
    public enum DevCycleFeature
    {
        [Description("force-update")]
        ForceUpdate,
        [Description("local-locker-convert")]
        LocalLockerConvert,
        [Description("cloud-locker-convert")]
        CloudLockerConvert,
        [Description("cloud-locker-share")]
        CloudLockerShare,
        [Description("b2b-to-b2c-share")]
        B2BToB2CShare,
        [Description("locker-version-migration")]
        LockerVersionMigration,
        [Description("windows-hello")]
        WindowsHello,
        [Description("share-for-groups")]
        ShareForGroups,
        [Description("share-via-link")]
        ShareViaLink,
        [Description("share-facelift")]
        ShareFacelift,
        [Description("nps-form")]
        NpsForm,
        [Description("trash-bin")]
        TrashBin,
        [Description("extension-categories")]
        ExtensionCategories,
        [Description("notifications-facelift")]
        NotificationsFacelift,
        [Description("automatic-feedback")]
        AutomaticFeedback,
        [Description("role-change")]
        RoleChange,
        [Description("remove-local-lockers")]
        RemoveLocalLockers,
    }
}
