#nullable enable
using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// A local file observed during change processing; combines the NTFS metadata with the placeholder
/// state of the entry.
/// </summary>
internal sealed record LocalFile
{
    /// <summary>
    /// Compared against remote LocalNodeInfo ids to decide tracking, replacement and mismatch.
    /// </summary>
    public required FileId FileId { get; init; }

    /// <summary>
    /// The path of the entry.
    /// </summary>
    public required string Path { get; init; }
    public required FileSystemEntry Entry { get; init; }
    public required bool IsPlaceholder { get; init; }
    public required bool InSync { get; init; }
    public required bool HasHardLinks { get; init; }
    /// <summary>
    /// Holds the change journal position this entry was read at.
    /// </summary>
    public required Usn Usn { get; init; }
    /// <summary>
    /// Null when the entry carries no identity; tracking then falls back to matching the file id.
    /// </summary>
    public required FileIdentityV4? Identity { get; init; }
    public required FileIdentityV4? ParentIdentity { get; init; }

    /// <summary>
    /// The completion state of the hash probe that produced the content identity.
    /// </summary>
    public required HashProbe ContentHash { get; init; }
    public bool IsDirectory => Entry.Attributes.HasFlag(FileAttributesEx.Directory);
    public bool IsHidden => Entry.Attributes.HasFlag(FileAttributesEx.Hidden);
    /// <summary>
    /// Symbolic links and junctions are name surrogates; such entries are excluded from sync.
    /// </summary>
    public bool IsReparseLink => ReparseTagFlags.IsNameSurrogate(Entry.ReparsePointTag);
    /// <summary>
    /// Separate from IsHidden: this comes from the pin-state attributes, not the hidden flag.
    /// </summary>
    public bool IsPinStateExcluded => Entry.Attributes.IsExcluded();
    public bool IsDehydrated => Entry.Attributes.HasFlag(FileAttributesEx.Offline);
    /// <summary>
    /// With an Offline placeholder this is the remote size, not bytes held locally; for example a
    /// 0-byte dehydrated file still counts as content to preserve.
    /// </summary>
    public long Size => Entry.Length;

    /// <summary>
    /// True when the entry has payload worth preserving — a hydrated file or an empty one. A dehydrated
    /// placeholder with a non-zero size has no local data to lose and is safe to replace.
    /// </summary>
    public bool HasContentToPreserve => !IsDehydrated || !(Size > 0);
}
