/*
 * Lists organization invite statuses, serialized as the lowercase EnumMember strings pending and
 * approved.
 */
using System.Runtime.Serialization;

namespace EvriLix.Data.Enums.Vault.Organization {

    public enum OrganizationInviteStatusEnum {
        [EnumMember(Value = "pending")]
        Pending,
        [EnumMember(Value = "approved")]
        Approved,
    }
}
