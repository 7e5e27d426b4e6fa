/*
 * Notification center event kinds. Each member except None carries two attributes: EnumMember
 * gives the wire string for serializers that honor it, and ClassType names the handler interface
 * paired with that event. Member names do not always match the wire strings, so ItemDeleted is
 * item_delete and IdentityAddedToGroup is item_share_group_share_create. Renaming a member leaves
 * its wire value alone, while editing a Value or a number changes which incoming strings or
 * integers match it.
 */
using System.Runtime.Serialization;
using EvriLix.Data.Attributes;
using EvriLix.Infrastructure.NotificationCenter.Handlers;

namespace EvriLix.Infrastructure.NotificationCenter.Enums
{
    public enum NotificationCenterEventTypeEnum
    {
        /// <summary>
        /// None is the zero default and has neither a wire string nor a handler type.
        /// </summary>
        None = 0,

        [ClassType(typeof(IItemShareCreateNotificationHandler))]
        [EnumMember(Value = "item_share_create")]
        ItemShareCreate = 1,

        [ClassType(typeof(IItemShareAcceptNotificationHandler))]
        [EnumMember(Value = "item_share_accept")]
        ItemShareAccept = 2,

        [ClassType(typeof(IItemShareRejectNotificationHandler))]
        [EnumMember(Value = "item_share_reject")]
        ItemShareReject = 3,

        [ClassType(typeof(IItemShareRemoveNotificationHandler))]
        [EnumMember(Value = "item_share_remove")]
        ItemShareRemove = 4,

        [ClassType(typeof(IItemShareNewPendingNotificationHandler))]
        [EnumMember(Value = "item_share_new_pending")]
        ItemShareNewPending = 5,

        [ClassType(typeof(IItemDeleteNotificationHandler))]
        [EnumMember(Value = "item_delete")]
        ItemDeleted = 6,

        [ClassType(typeof(IItemUpdateNotificationHandler))]
        [EnumMember(Value = "item_update")]
        ItemUpdated = 7,

        [ClassType(typeof(IIdentityUpdateNotificationHandler))]
        [EnumMember(Value = "identity_update")]
        IdentityUpdated = 8,

        /// <summary>
        /// The group events use item_share_ prefixed strings even though the members are named for
        /// identities and groups.
        /// </summary>
        [ClassType(typeof(IIdentityAddedToGroupNotificationHandler))]
        [EnumMember(Value = "item_share_group_share_create")]
        IdentityAddedToGroup = 9,

        [ClassType(typeof(IIdentityRemovedFromGroupNotificationHandler))]
        [EnumMember(Value = "item_share_group_share_remove")]
        IdentityRemovedFromGroup = 10,

        [ClassType(typeof(IGroupShareCreatedNotificationHandler))]
        [EnumMember(Value = "item_share_share_to_group_create")]
        ShareToGroupCreated = 11,

        [ClassType(typeof(IGroupShareRemovedNotificationHandler))]
        [EnumMember(Value = "item_share_share_to_group_remove")]
        ShareToGroupRemoved = 12,

        [ClassType(typeof(IItemCreateNotificationHandler))]
        [EnumMember(Value = "item_create")]
        ItemCreated = 13,
    }
}
