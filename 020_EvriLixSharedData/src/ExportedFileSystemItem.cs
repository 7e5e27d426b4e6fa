/*
 * Describes one exported file-system item: its tracking flag, item type, pin and sync states, ids
 * and extra details such as modification time, checksum, link flags and USN record. The generic
 * class leaves the identity type open, and the two subclasses fix it to ExportedFileIdentity or
 * ExportedFileIdentityV4.
 */
using System;

namespace EvriLix.Shared.Data;

#pragma warning disable CA1051
public class ExportedFileSystemItem<TIdentity>
{
    // Item tracking
    public bool IsTracked { get; set; }

    public ExportedItemType Type { get; set; }

    // States
    public FilePinState? PinState { get; set; }

    public FileInSyncState? InSyncState { get; set; }

    /// <summary>
    /// The id fields are nullable, so an unset value stays null.
    /// </summary>
    public long? FileId { get; set; }

    public long? SyncRootFileId { get; set; }

    public TIdentity? FileIdentity { get; set; }

    // Extra info
    public long? ModTime { get; set; }

    public string? Checksum { get; set; }

    public bool IsSymLink { get; set; }

    public bool IsMountPoint { get; set; }

    public ExportedUsnRecord? UsnRecord { get; set; }

    public FileAttributesEx FileAttributes { get; set; }

    /// <summary>
    /// Prints only IsTracked, Type, InSyncState, FileAttributes and FileIdentity, wrapped in
    /// literal braces from the doubled braces. A null InSyncState or identity prints as an empty
    /// string, as in "Identity = }".
    /// </summary>
    public override string ToString() =>
        $"{{IsTracked = {this.IsTracked}, Type = {this.Type}, InSyncState = {this.InSyncState}, Attributes = {this.FileAttributes}, Identity = {this.FileIdentity}}}";
}
#pragma warning restore CA1051

#pragma warning disable CA1034
public class ExportedFileSystemItem : ExportedFileSystemItem<ExportedFileIdentity>
{
}
#pragma warning restore CA1034

#pragma warning disable CA1034
public class ExportedFileSystemItemV4 : ExportedFileSystemItem<ExportedFileIdentityV4>
{
}
#pragma warning restore CA1034
