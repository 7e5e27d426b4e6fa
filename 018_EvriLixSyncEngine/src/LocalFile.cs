using EvriLix.Shared.Data;

namespace EvriLix.SyncEngine;

/// <summary>
/// Captures the local filesystem state of a file at planning time —
/// the enumerated <see cref="FileSystemEntry"/> facts together with placeholder/sync status.
/// </summary>
internal sealed record LocalFile
{
    /// <summary>The 128-bit local FileId of the file.</summary>
    public required FileId FileId { get; init; }

    /// <summary>The local path of the file.</summary>
    public required LocalPath Path { get; init; }

    /// <summary>The filesystem entry facts for the file.</summary>
    public required FileSystemEntry Entry { get; init; }

    /// <summary>Whether the file is a placeholder, i.e. the file has not been downloaded yet.</summary>
    public required bool IsPlaceholder { get; init; }

    /// <summary>Whether the file is in-sync with the remote counterpart.</summary>
    public required bool InSync { get; init; }

    /// <summary>Whether the file has hard links.</summary>
    public required bool HasHardLinks { get; init; }

    /// <summary>The USN record for the file from the previous synchronization.</summary>
    public required Usn Usn { get; init; }

    /// <summary>
    /// The file's identity, or <see langword="null"/> when it could not be obtained.
    /// </summary>
    public required FileIdentityV4? Identity { get; init; }

    /// <summary>
    /// The identity of the file's parent, or <see langword="null"/> when it could not be obtained.
    /// </summary>
    public required FileIdentityV4? ParentIdentity { get; init; }

    /// <summary>
    /// The content hashes of the file, each computed on first request and memoized.
    /// </summary>
    public required HashProbe ContentHash { get; init; }

    /// <summary>Whether the file is a directory.</summary>
    public bool IsDirectory => Entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_DIRECTORY);

    /// <summary>Whether the file is hidden.</summary>
    public bool IsHidden => Entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_HIDDEN);

    /// <summary>
    /// Whether the file is a name surrogate reparse point — a link whose
    /// reparse data stores the name of another object on the local disk
    /// (symlinks and junctions).
    /// </summary>
    public bool IsReparseLink => ReparseTagFlags.IsNameSurrogate(Entry.ReparsePointTag);

    /// <summary>Whether the file pin state is excluded.</summary>
    public bool IsPinStateExcluded => Entry.Attributes.IsExcluded();

    /// <summary>Whether the file is dehydrated, i.e. the content is not downloaded.</summary>
    public bool IsDehydrated => Entry.Attributes.HasFlag(FileAttributesEx.FILE_ATTRIBUTE_OFFLINE);

    /// <summary>The size of the file in bytes.</summary>
    public long Size => Entry.Length;

    /// <summary>
    /// Whether the local file holds content to preserve: it is not dehydrated,
    /// or it is empty.
    /// </summary>
    public bool HasContentToPreserve => !IsDehydrated || Size <= 0;
}
