using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Mirror of VaultItem without Value, EditorSignature and ValueSignature, so it can be built
/// without fetching the encrypted contents; a shared field changed in one class should change in
/// the other.
/// </summary>
public class VaultItemWithoutValue
{
    /// <summary>
    /// Identifier of an item in the user vault.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// Optional parent identifier.
    /// </summary>
    public required Guid? ParentId { get; init; }

    /// <summary>
    /// Last modification date of the item value contents.
    /// </summary>
    public required DateTimeOffset ValueVersion { get; init; }

    /// <summary>
    /// Item version string.
    /// </summary>
    public required string Version { get; init; }

    /// <summary>
    /// Type of the item.
    /// </summary>
    public required VaultItemType Type { get; init; }

    /// <summary>
    /// Encrypted private key to decrypt the value.
    /// </summary>
    public required byte[] EncryptedPrivateKey { get; init; }

    /// <summary>
    /// Public key associated with the item to encrypt its value.
    /// </summary>
    public required byte[] PublicKey { get; init; }

    /// <summary>
    /// Encrypted copy of the key that encrypts the item's value.
    /// </summary>
    public required byte[] EncryptedValueKey { get; init; }
}
