using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Per-item context the sidecar forwards with each migration progress event.
/// <see cref="FileId"/> is the v4 file id (what the Previews cache records
/// for placeholder lookup); <see cref="Path"/> is the v4-Locker file path;
/// <see cref="Entry"/> is the v4-Locker entry; <see cref="IsDehydrated"/>
/// is the Preview Cache's placeholder lookup result evaluated against the
/// v4 file id. <see cref="V4Node"/> is the live (possibly merged) transport
/// <see cref="Node"/> — used by the Task Manager to populate the row's
/// permanent encrypted-size cell sourced from the node's <c>Size</c>; the
/// .nlk/.nlfv2 double-encryption doubles that on disk, so TM halves it to
/// show the true plaintext size.
/// </summary>
public record MigrationItemContext
{
    public required FileId FileId { get; init; }
    public required string Path { get; init; }
    public required FileSystemEntry Entry { get; init; }
    /// <summary>
    /// Evaluated against FileId, not Path, so a renamed placeholder still resolves.
    /// </summary>
    public required bool IsDehydrated { get; init; }
    /// <summary>
    /// Size from this node is doubled on disk by the double encryption, so a 2000-byte value shows
    /// as 1000 bytes plaintext.
    /// </summary>
    public required Node V4Node { get; init; }
}
