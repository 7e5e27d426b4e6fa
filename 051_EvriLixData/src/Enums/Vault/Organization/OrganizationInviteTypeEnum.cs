/*
 * Lists organization invite kinds, request or link, with lowercase EnumMember names for
 * serialization.
 */
using System.Runtime.Serialization;

namespace EvriLix.Data.Enums.Vault.Organization {

    public enum OrganizationInviteTypeEnum {
        [EnumMember(Value = "request")]
        Request,
        [EnumMember(Value = "link")]
        Link,
    }

}
