/*
 * Lists organization item kinds for serialization. Through EnumMember, Vaults and Groups are
 * written in the plural and Organization in the singular.
 */
using System.Runtime.Serialization;

namespace EvriLix.Data.Enums.Vault.Organization {

    public enum OrganizationItemTypeEnum {
        [EnumMember(Value = "vaults")]
        Vaults,
        [EnumMember(Value = "groups")]
        Groups,
        [EnumMember(Value = "organization")]
        Organization
    }

}
