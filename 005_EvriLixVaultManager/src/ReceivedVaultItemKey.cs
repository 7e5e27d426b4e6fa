/*
 * Models one share of a vault item's key between a recipient identity and a sharer identity. It
 * holds user and organization details for each side, the encrypted item and secret private keys,
 * the share status, the ACLs and several signatures. Required members must be present when the
 * record is deserialized, and several optional members are left out of the output when they are
 * null.
 */
using System.Text.Json.Serialization;

namespace EvriLix.VaultManager;

internal class ReceivedVaultItemKey
{
    /// <summary>
    /// UserId, Email and OrganizationUserStatus have no ignore condition, so a null value is
    /// written as an explicit JSON null rather than omitted.
    /// </summary>
    [JsonPropertyName("user_id")]
    public long? UserId { get; init; }

    [JsonPropertyName("email")]
    public string? Email { get; init; }

    [JsonPropertyName("organization_user_status")]
    public string? OrganizationUserStatus { get; init; }

    [JsonPropertyName("identity_key_id")]
    public required Guid IdentityKeyId { get; init; }

    [JsonPropertyName("sharer_email")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SharerEmail { get; init; }

    [JsonPropertyName("sharer_user_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public long? SharerUserId { get; init; }

    [JsonPropertyName("sharer_organization_user_status")]
    public string? SharerOrganizationUserStatus { get; init; }

    [JsonPropertyName("sharer_identity_key_id")]
    public required Guid SharerIdentityKeyId { get; init; }

    /// <summary>
    /// Travels as a base64 string in JSON.
    /// </summary>
    [JsonPropertyName("encrypted_item_private_key")]
    public required byte[] EncryptedItemPrivateKey { get; init; }

    [JsonPropertyName("status")]
    public required ItemShareStatus Status { get; init; }

    [JsonPropertyName("item_signature")]
    public required byte[] ItemSignature { get; init; }

    [JsonPropertyName("sharer_signature")]
    public required byte[] SharerSignature { get; init; }

    [JsonPropertyName("public_key")]
    public required byte[] PublicKey { get; init; }

    [JsonPropertyName("dek_info")]
    public required string DekInfo { get; init; }

    /// <summary>
    /// This is a plain string, unlike the DateTimeOffset fields, so it is never parsed as a date.
    /// </summary>
    [JsonPropertyName("version")]
    public required string Version { get; init; }

    [JsonPropertyName("updated_at")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTimeOffset? UpdatedAt { get; init; }

    [JsonPropertyName("deleted_at")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public DateTimeOffset? DeletedAt { get; init; }

    /// <summary>
    /// Because this is an array, one share can hold several ACL values, and an empty array is still
    /// written.
    /// </summary>
    [JsonPropertyName("item_acls")]
    public required AclType[] ItemAcls { get; init; }

    /// <summary>
    /// Optional, unlike PublicKey, and omitted from output when null.
    /// </summary>
    [JsonPropertyName("editor_public_key")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public byte[]? EditorPublicKey { get; init; }

    /// <summary>
    /// A second encrypted private key, this one for the secret, with its own signature fields
    /// below.
    /// </summary>
    [JsonPropertyName("encrypted_secret_private_key")]
    public required byte[] EncryptedSecretPrivateKey { get; init; }

    [JsonPropertyName("secret_signature")]
    public required byte[] SecretSignature { get; init; }

    [JsonPropertyName("item_secret_signature")]
    public required byte[] ItemSecretSignature { get; init; }

    [JsonPropertyName("secret_sharer_signature")]
    public required byte[] SecretSharerSignature { get; init; }

    [JsonPropertyName("organization_user_role")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? OrganizationUserRole { get; init; }

    [JsonPropertyName("sharer_organization_user_role")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? SharerOrganizationUserRole { get; init; }

    [JsonPropertyName("folder_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Guid? FolderId { get; init; }
}
