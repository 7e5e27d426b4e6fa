/*
 * JSON contracts for a user's organization data: membership, invites, organization details,
 * settings, and the organization key with its shared items. Each class is internal and implements
 * an interface from EvriLix.Data.Contracts.Organization, so code outside the assembly reaches
 * these objects only through those interfaces. Members typed as interfaces carry
 * ConcreteTypeConverter naming the class to build, because Json.NET cannot instantiate an
 * interface by itself. ApiUser uses the same converter to reach these classes from a user reply.
 * Key material fields are byte arrays read through OriginalBase64Converter.
 */
using Newtonsoft.Json;
using EvriLix.Data.Enums;
using EvriLix.Data.Enums.Vault.Organization;
using System;
using System.Collections.Generic;
using EvriLix.Api.Contracts.Organization;
using EvriLix.Core.Json;
using EvriLix.Data.Contracts.Organization;

namespace EvriLix.Api.Contracts.Organization
{
    /// <summary>
    /// Membership record that links a user id and uuid to an organization, with a role, a status
    /// and the organization nested inside.
    /// </summary>
    internal class OrganizationUser: IOrganizationUser
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("organization_id")]
        public int OrganizationId { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("user_uuid")]
        public Guid UserUuid { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("role")]
        public AclEnum Role { get; set; }

        [JsonProperty("status")]
        public OrganizationUserStatusEnum Status { get; set; }

        /// <summary>
        /// Nullable, so it stays null when the reply gives no time for a status change or for last
        /// activity.
        /// </summary>
        [JsonProperty("status_changed_at")]
        public DateTime? StatusChangedAt { get; set; }

        [JsonProperty("last_activity_at")]
        public DateTime? LastActivityAt { get; set; }

        /// <summary>
        /// The converter builds a UserOrganization here, so the nested object is read with that
        /// class's fields.
        /// </summary>
        [JsonProperty("organization")]
        [JsonConverter(typeof(ConcreteTypeConverter<UserOrganization>))]
        public IUserOrganization Organization { get; set; }
    }

    /// <summary>
    /// An invite into an organization, with its status, type, invited email and creator id.
    /// </summary>
    internal class UserOrganizationInvite: IUserOrganizationInvite
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("organization_id")]
        public int OrganizationId { get; set; }

        [JsonProperty("status")]
        public OrganizationInviteStatusEnum Status { get; set; }

        [JsonProperty("type")]
        public OrganizationInviteTypeEnum Type { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("creator_id")]
        public int CreatorId { get; set; }

        /// <summary>
        /// The nested organization is built the same way as in OrganizationUser.
        /// </summary>
        [JsonProperty("organization")]
        [JsonConverter(typeof(ConcreteTypeConverter<UserOrganization>))]
        public IUserOrganization Organization { get; set; }

    }

    /// <summary>
    /// One item shared through the organization key, with its item type, its organization item type
    /// and two public keys.
    /// </summary>
    internal class UserOrganizationItem : IUserOrganizationItem
    {
        [JsonProperty("item_id")]
        public Guid ItemId { get; set; }

        [JsonProperty("type")]
        public ItemType Type { get; set; }

        /// <summary>
        /// Both key fields pass through OriginalBase64Converter, which converts between the JSON
        /// string and the byte array.
        /// </summary>
        [JsonProperty("public_key")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] PublicKey { get; set; }

        [JsonProperty("secret_public_key")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] SecretPublicKey { get; set; }

        [JsonProperty("item_type")]
        public OrganizationItemTypeEnum ItemType { get; set; }
    }

    /// <summary>
    /// Organization key record: encrypted private keys, public keys and signatures for the secret
    /// and item keys, plus the items the key covers.
    /// </summary>
    internal class UserOrganizationKey: IUserOrganizationKey
    {
        [JsonProperty("uuid")]
        public Guid Uuid { get; set; }

        [JsonProperty("organization_uuid")]
        public Guid OrganizationUuid { get; set; }

        /// <summary>
        /// Every byte array in this class uses the same OriginalBase64Converter.
        /// </summary>
        [JsonProperty("encrypted_secret_private_key")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] EncryptedSecretPrivateKey { get; set; }

        [JsonProperty("encrypted_item_private_key")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] EncryptedItemPrivateKey { get; set; }

        [JsonProperty("secret_public_key")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] SecretPublicKey { get; set; }

        [JsonProperty("item_public_key")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] ItemPublicKey { get; set; }

        [JsonProperty("item_secret_signature")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] ItemSecretSignature { get; set; }

        [JsonProperty("item_signature")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] ItemSignature { get; set; }

        [JsonProperty("secret_signature")]
        [JsonConverter(typeof(OriginalBase64Converter))]
        public byte[] SecretSignature { get; set; }

        /// <summary>
        /// The converter is given IEnumerable&lt;UserOrganizationItem&gt;, and the result fits this
        /// property because IEnumerable&lt;T&gt; is covariant.
        /// </summary>
        [JsonProperty("items")]
        [JsonConverter(typeof(ConcreteTypeConverter<IEnumerable<UserOrganizationItem>>))]
        public IEnumerable<IUserOrganizationItem> Items { get; set; }
    }

    /// <summary>
    /// Organization details: title, uuid, seat count, optional expiry, free flag and quota id.
    /// </summary>
    internal class UserOrganization : IUserOrganization
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("uuid")]
        public Guid UUID { get; set; }

        [JsonProperty("purchased_seats")]
        public int PurchasedSeats { get; set; }

        /// <summary>
        /// Null when the reply gives no expiration date.
        /// </summary>
        [JsonProperty("expiration_date")]
        public DateTime? ExpirationDate { get; set; }

        [JsonProperty("free")]
        public bool IsFree { get; set; }

        [JsonProperty("quota_id")]
        public int QuotaId { get; set; }
    }

    /// <summary>
    /// One organization setting, stored as a key with an untyped value.
    /// </summary>
    internal class UserOrganizationSetting: IUserOrganizationSetting
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("organization_id")]
        public int OrganizationId { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        /// <summary>
        /// Typed as object, so Json.NET keeps whatever the JSON holds, such as a string, number,
        /// boolean, or a JObject for a nested object; readers must check the runtime type.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }
    }
}
