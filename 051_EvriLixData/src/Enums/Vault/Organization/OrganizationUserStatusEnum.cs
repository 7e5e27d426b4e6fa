/*
 * Lists organization user statuses. Only Active has an EnumMember name, and None is the default.
 */
using System.Runtime.Serialization;

namespace EvriLix.Data.Enums.Vault.Organization {

    public enum OrganizationUserStatusEnum {
        None,
        [EnumMember(Value = "active")]
        Active,
    }

}
