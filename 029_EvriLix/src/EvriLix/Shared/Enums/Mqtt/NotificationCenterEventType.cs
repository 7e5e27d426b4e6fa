/*
 * Lists notification-center event types; for serializers that honour EnumMember, each attribute
 * supplies the snake_case string written and read in place of the member name.
 */
using System.Runtime.Serialization;

namespace EvriLix.Shared.Enums.Mqtt;

internal enum NotificationCenterEventType
{
    [EnumMember(Value = "item_share_create")]
    ItemShareCreate,

    [EnumMember(Value = "item_share_accept")]
    ItemShareAccept,

    [EnumMember(Value = "item_share_reject")]
    ItemShareReject,

    [EnumMember(Value = "item_share_remove")]
    ItemShareRemove,

    [EnumMember(Value = "item_share_new_pending")]
    ItemShareNewPending,

    [EnumMember(Value = "item_delete")]
    ItemDeleted,

    [EnumMember(Value = "item_update")]
    ItemUpdated,

    [EnumMember(Value = "identity_update")]
    IdentityUpdated,

    /// <summary>
    /// Several member names differ from their wire strings; for example, this one maps to
    /// item_share_group_share_create, so match incoming text against the attribute value, not the
    /// name.
    /// </summary>
    [EnumMember(Value = "item_share_group_share_create")]
    IdentityAddedToGroup,

    [EnumMember(Value = "item_share_group_share_remove")]
    IdentityRemovedFromGroup,

    [EnumMember(Value = "item_share_share_to_group_create")]
    ShareToGroupCreated,

    [EnumMember(Value = "item_share_share_to_group_remove")]
    ShareToGroupRemoved,

    [EnumMember(Value = "item_create")]
    ItemCreated,

    [EnumMember(Value = "item_share_permission_change")]
    ItemPermissionsChanged
}
