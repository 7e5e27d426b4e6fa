/*
 * Placeholder snapshot: pin and sync states, file and sync-root ids, and a generic identity, which
 * the non-generic subclass fixes to FileIdentity.
 */
namespace EvriLix.Shared.Data;

public class BasicPlaceholderInfo<T>
{
    public required FilePinState PinState { get; init; }
    public required FileInSyncState InSyncState { get; init; }
    public required FileId FileId { get; init; }
    public required FileId SyncRootFileId { get; init; }
    public required T FileIdentity { get; init; }
}

public class BasicPlaceholderInfo : BasicPlaceholderInfo<FileIdentity>;
