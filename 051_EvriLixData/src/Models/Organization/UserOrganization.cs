using System;
using Newtonsoft.Json;
using EvriLix.Data.Enums;
using EvriLix.Data.Enums.Vault.Organization;

namespace EvriLix.Data.Models.Organization
{
    // The user's organization data as the API sends it inside the user (EvriLix.Core.UserSession.User).

    /// <summary>
    /// An organization, as nested in a membership or an invite.
    /// </summary>
    public class UserOrganization
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("uuid")]
        public Guid UUID { get; set; }
    }

    /// <summary>
    /// The user's membership of an organization.
    /// </summary>
    public class OrganizationUser
    {
        [JsonProperty("role")]
        public AclEnum Role { get; set; }

        [JsonProperty("organization")]
        public UserOrganization Organization { get; set; }
    }

    /// <summary>
    /// A pending invitation to join an organization.
    /// </summary>
    public class UserOrganizationInvite
    {
        [JsonProperty("organization")]
        public UserOrganization Organization { get; set; }
    }

    /// <summary>
    /// One setting of the user's organization.
    /// </summary>
    public class UserOrganizationSetting
    {
    }

    /// <summary>
    /// The organization's key material that the user holds.
    /// </summary>
    public class UserOrganizationKey
    {
        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        [JsonProperty("organization_uuid")]
        public Guid OrganizationUuid { get; set; }

        [JsonProperty("secret_public_key")]
        public byte[] SecretPublicKey { get; set; }

        [JsonProperty("item_public_key")]
        public byte[] ItemPublicKey { get; set; }

        [JsonProperty("items")]
        public UserOrganizationItem[] Items { get; set; }
    }

    /// <summary>
    /// An item that the organization shares with the user, with its public keys.
    /// </summary>
    public class UserOrganizationItem
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("public_key")]
        public byte[] PublicKey { get; set; }

        [JsonProperty("secret_public_key")]
        public byte[] SecretPublicKey { get; set; }

        [JsonProperty("item_type")]
        public OrganizationItemTypeEnum ItemType { get; set; }
    }
}
