using System;

namespace EvriLix.Shared.Data;

/// <summary>
/// Full vault item including the encrypted Value and its signatures; VaultItemWithoutValue holds
/// the same fields except Value, EditorSignature and ValueSignature.
/// </summary>
public class VaultItem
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
    /// Signature from someone who last edited this item.
    /// </summary>
    public required byte[] EditorSignature { get; init; }

    /// <summary>
    /// Encrypted value of the item.
    /// </summary>
    public required byte[] Value { get; init; }

    /// <summary>
    /// Signature over the value version.
    /// </summary>
    public required byte[] ValueSignature { get; init; }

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
