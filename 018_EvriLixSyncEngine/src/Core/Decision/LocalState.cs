using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.SyncEngine.Core.Decision;

/// <summary>
/// A platform-independent snapshot of the local filesystem state
/// for a single file, captured after an Explorer event was normalized.
/// </summary>
/// <remarks>
/// Produced by the right-hand side of per-platform
/// <c>IFileSystemWatcher</c> implementations and consumed
/// by the unified system component.
/// <para/>
/// The <see cref="Usn"/> is carried for debugging and grouping but is not
/// a FIFO guarantee — NTFS USN ordering is journal scan order, not event
/// arrival order, so ordering events by <c>Usn</c> would silently break
/// parent-before-child handling of divided
/// <c>RenamedOldName</c>/<c>RenamedNewName</c> pairs.
/// </remarks>
internal sealed record LocalState
{
    /// <summary>
    /// The file's 128-bit NTFS file reference number paired with the
    /// source volume serial number. Stable across renames within the
    /// same volume; reused after deletion.
    /// </summary>
    public required FileId FileId { get; init; }

    /// <summary>
    /// The file's path at the time the event was observed.
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// Whether the file is a cloud placeholder, i.e., its dataless
    /// content bytes live in the cloud provider and the local file
    /// is a metadata-only stub.
    /// </summary>
    public required bool IsPlaceholder { get; init; }

    /// <summary>
    /// Whether the file is in sync with the provider, i.e., its
    /// local metadata and content match the canonical state reported by the provider.
    /// </summary>
    public required bool InSync { get; init; }

    /// <summary>
    /// Whether the entry is a directory. Directories are handled by a
    /// separate decision branch and do not feed the file content ladder.
    /// </summary>
    public required bool IsDirectory { get; init; }

    /// <summary>
    /// Whether the file or folder has the hidden attribute set.
    /// </summary>
    public required bool IsHidden { get; init; }

    /// <summary>
    /// Whether the file or folder is a reparse-point link (symbolic link, junction point, etc.)
    /// </summary>
    public required bool IsReparseLink { get; init; }

    /// <summary>
    /// Whether the file has one or more hard link aliases
    /// (i.e. <c>LinkCount</c> exceeds 1). HLA files are not sync-capable.
    /// </summary>
    public required bool HasHardLinks { get; init; }

    /// <summary>
    /// Whether the file matches a pin-state exclusion pattern
    /// and must never be offered for hydration or dehydration.
    /// </summary>
    public required bool IsPinStateExcluded { get; init; }

    /// <summary>
    /// The file size in bytes as reported by standard filesystem routines.
    /// </summary>
    public required long Size { get; init; }

    /// <summary>
    /// The NTFS Update Sequence Number observed for this entry, or
    /// <see cref="Usn.Zero"/> when the platform does not expose USNs.
    /// Carried for debugging and grouping; not a FIFO guarantee —
    /// see the type-level remark.
    /// </summary>
    public required Usn Usn { get; init; }

    /// <summary>
    /// Factory that computes a content hash of the specified type on demand.
    /// </summary>
    /// <remarks>
    /// Consumers must call this provider on the file IO worker pool, not
    /// on the hydration worker or the decision loop.
    /// </remarks>
    public Func<HashType, ContentHash>? ContentHashProvider { get; init; }

    /// <summary>
    /// The filesystem entry this state was captured from.
    /// </summary>
    public required FileSystemEntry Entry { get; init; }

    /// <summary>
    /// Cloud identifier for this entry, or <see langword="null"/> when unknown.
    /// </summary>
    public FileIdentityV4? Identity { get; init; }

    /// <summary>
    /// Cloud identifier for the parent directory, or <see langword="null"/> when unknown.
    /// </summary>
    public FileIdentityV4? ParentIdentity { get; init; }

    /// <summary>
    /// The parameterless constructor is declared explicitly because declaring the private copy
    /// constructor would otherwise leave object initializers with no accessible constructor.
    /// </summary>
    public LocalState()
    {
    }
    
    /// <summary>
    /// Never call this, copy constructor for <c>with</c> clauses support
    /// </summary>
    [SetsRequiredMembers]
    private LocalState(LocalState original)
    {
        // Each property is listed by hand because a record's own copy constructor replaces the
        // generated one, so a property added to the type but not copied here drops to its default
        // in every with expression.
        FileId = original.FileId;
        Path = original.Path;
        IsPlaceholder = original.IsPlaceholder;
        InSync = original.InSync;
        IsDirectory = original.IsDirectory;
        IsHidden = original.IsHidden;
        IsReparseLink = original.IsReparseLink;
        HasHardLinks = original.HasHardLinks;
        IsPinStateExcluded = original.IsPinStateExcluded;
        // Size is copied as observed; a copy that marks the file dehydrated or hydrated must set
        // Size itself if the on-disk length changed.
        Size = original.Size;
        // Usn is copied unchanged, so a derived state keeps the sequence number of the original
        // observation rather than a fresh one.
        Usn = original.Usn;
        // The hash provider delegate is shared, not cloned, so a copy made with a with expression
        // computes hashes from the same captured source as the original.
        ContentHashProvider = original.ContentHashProvider;
        // Entry is copied by reference; a with expression that changes Path or FileId leaves Entry
        // still describing the entry the state was captured from.
        Entry = original.Entry;
        // Identity and ParentIdentity may be null and stay null in the copy; callers set them
        // explicitly in the with clause once the cloud identity is resolved.
        Identity = original.Identity;
        ParentIdentity = original.ParentIdentity;
    }
}
